/*
 * Drives each Video extension through the stub node tree and checks what it writes back: names,
 * parameters, traces, status messages and sent commands. xUnit builds a new instance per test, so
 * the constructor gives every test its own non-temporary configuration with VideoConfiguration
 * attached. AddSystem hangs a system node under that configuration, and UsbChannel adds a USB
 * camera with one channel set to a known start, from which the data rate cases are traced.
 */
using System.Text;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
using Xunit;

namespace Video.Configuration.Tests
{
	// One class: VideoConfiguration keeps the last non-temporary configuration in a static field.
	public class ExtensionTests
	{
		private const string ListRequiresInit = "To list available video formats, the hardware must be initialized.";
		private const string QualityInformation = "Storing a video of a quality higher than 95 results in a file size and data traffic increase which is not acceptable under normal operating conditions.";

		private readonly ConfigurationNode configurationNode = new ConfigurationNode("Configuration", false);
		private readonly VideoConfiguration configuration;

		public ExtensionTests()
		{
			this.configuration = this.configurationNode.Attach(new VideoConfiguration());
		}

		private Node AddSystem<T>(string name, T extension) where T : IMalNodeExtension
		{
			Node node = new Node(name, this.configurationNode);
			node.Attach(extension);
			return node;
		}

		// A video channel of a USB camera: 320x240, quality 60, 10 fps.
		private VideoChannel UsbChannel(out ChannelNode node)
		{
			node = new ChannelNode("Video", AddSystem("USB camera", new VideoSystemUSBCamera()), MalDataType.Video);
			node.SetParameter("resolutionWidth", 320);
			node.SetParameter("resolutionHeight", 240);
			// Stored as a byte, since Assert.Equal on boxed values treats byte 60 and int 60 as
			// different.
			node.SetParameter("jpegQuality", (byte)60);
			node.SampleRate = 10;
			return node.Attach(new VideoChannel());
		}

		private static double DataRate(Node node)
		{
			// Data rates are strings ending in " kB/s"; this strips the suffix and parses with the
			// current culture.
			return double.Parse(((string)node.GetParameter("dataRate")).Replace(" kB/s", ""));
		}

		[Fact]
		public void ConfigurationRegistered_TemporaryLeavesLastInPlace()
		{
			Assert.Equal(new[] { "DIAGNOSTICS mode" }, this.configurationNode.Traces);
			Assert.Same(this.configurationNode, VideoConfiguration.GetLastNonTemporaryMalConfiguration());

			// A temporary configuration still traces but must leave the registered one in place.
			ConfigurationNode temporary = new ConfigurationNode("Temporary", true);
			temporary.Attach(new VideoConfiguration());
			Assert.Equal(new[] { "DIAGNOSTICS mode" }, temporary.Traces);
			Assert.Same(this.configurationNode, VideoConfiguration.GetLastNonTemporaryMalConfiguration());
		}

		[Fact]
		public void PostInitHardwareReachesEveryVideoSystem()
		{
			VideoSystemUSBCamera first = new VideoSystemUSBCamera();
			VideoSystemUSBCamera second = new VideoSystemUSBCamera();
			// The extender is added before both cameras, so the test shows PostInitHardware still
			// reaches the cameras after it.
			AddSystem("Extender", new VideoSystemVideoExtender());
			AddSystem("First", first);
			AddSystem("Second", second);

			this.configuration.PostInitHardware();

			// An empty string rather than the must-be-initialized text shows each camera saw the
			// init, and an empty node list is accepted.
			Assert.Equal("", first.listVideoFormats(new IMalNode[0]));
			Assert.Equal("", second.listVideoFormats(new IMalNode[0]));
		}

		[Fact]
		public void AcquisitionStartAndStopSetMeasuring()
		{
			Assert.False(this.configuration.IsMeasuring);
			this.configuration.PostStartAcquisition();
			Assert.True(this.configuration.IsMeasuring);
			this.configuration.PostStopAcquisition();
			Assert.False(this.configuration.IsMeasuring);
		}

		[Fact]
		public void InitAfterUserCreateRenamesChannels()
		{
			ChannelNode usbChannelNode;
			UsbChannel(out usbChannelNode);
			((VideoSystemBase)usbChannelNode.ParentMalNode.Extension).InitAfterUserCreate();
			Assert.Equal("Video (USB camera)", usbChannelNode.Name);

			VideoSystemIPCamera ipCamera = new VideoSystemIPCamera();
			Node connectorNode = new Node("Connector", AddSystem("IP camera", ipCamera));
			connectorNode.Attach(new VideoConnectorIPCamera());
			// A trailing "-1" is dropped before the connector name is appended without a space;
			// "Stream" only gains the suffix.
			ChannelNode cut = new ChannelNode("Cam-A-1", connectorNode, MalDataType.Video);
			cut.Attach(new VideoChannelIPCamera());
			ChannelNode kept = new ChannelNode("Stream", connectorNode, MalDataType.Video);
			kept.Attach(new VideoChannelIPCamera());
			ipCamera.InitAfterUserCreate();
			Assert.Equal("Cam-A(Connector)", cut.Name);
			Assert.Equal("Stream(Connector)", kept.Name);
		}

		[Fact]
		public void ExtenderPortsCountOnlyExtenderConnectors()
		{
			Node extenderNode = AddSystem("Extender", new VideoSystemVideoExtender());
			// A non-extender connector added first takes no port number, so numbering starts at
			// 1234 with "A".
			new Node("Other", extenderNode).Attach(new VideoConnectorIPCamera());
			VideoConnectorVideoExtender first = new Node("A", extenderNode).Attach(new VideoConnectorVideoExtender());
			VideoConnectorVideoExtender second = new Node("B", extenderNode).Attach(new VideoConnectorVideoExtender());

			Assert.Equal((ushort)1234, first.portNumber);
			Assert.Equal((ushort)1235, second.portNumber);
		}

		[Fact]
		public void FrameRateFromNumberOnly()
		{
			ChannelNode node;
			VideoChannel channel = UsbChannel(out node);
			channel.frameRate = "25";
			Assert.Equal(25.0, node.SampleRate);
			Assert.Equal(25.0, channel.frameRate);
			Assert.Equal("25 fps", channel.frameRateInfo);

			// Unparsable text leaves the rate at 25 rather than zeroing it.
			channel.frameRate = "fast";
			Assert.Equal(25.0, node.SampleRate);
		}

		[Fact]
		public void ImageSettingsHiddenForCoaxPressel()
		{
			Node system = AddSystem("USB camera", new VideoSystemUSBCamera());
			Assert.True(new ChannelNode("Video", system, MalDataType.Video).Attach(new VideoChannel()).IsImageSettingsVisible);
			Assert.False(new ChannelNode("Coax", system, MalDataType.CoaxPressel).Attach(new VideoChannel()).IsImageSettingsVisible);
		}

		[Theory]
		[InlineData(0, 320, 240, 50, 25.0, 281.25)]
		[InlineData(1, 160, 120, 40, 10.0, 23.90625)]
		[InlineData(2, 640, 480, 60, 25.0, 1800.0)]
		public void ModeSetsResolutionQualityAndDataRate(int mode, int width, int height, int quality, double rate, double dataRate)
		{
			ChannelNode node;
			VideoChannel channel = UsbChannel(out node);
			node.SampleRate = 25;
			// Mode also sets the sample rate, as mode 1 drops it to 10. Worked check: mode 2 gives
			// 640 × 480 at 25 fps and quality 60 → 1800; a quarter of the pixels at 10 fps gives
			// 1800 × 0.25 × 0.4 = 180 for UsbChannel's start.
			channel.ModeChanged((ushort)mode);

			Assert.Equal(width, node.GetParameter("resolutionWidth"));
			Assert.Equal(height, node.GetParameter("resolutionHeight"));
			Assert.Equal((byte)quality, node.GetParameter("jpegQuality"));
			Assert.Equal(rate, node.SampleRate);
			Assert.Equal(dataRate, DataRate(node), 6);
		}

		[Fact]
		public void UnknownModeChangesNothing()
		{
			ChannelNode node;
			// Mode 3 matches no case: parameters keep UsbChannel's values and dataRate is never
			// written, so GetParameter returns null.
			UsbChannel(out node).ModeChanged(3);
			Assert.Equal(320, node.GetParameter("resolutionWidth"));
			Assert.Equal((byte)60, node.GetParameter("jpegQuality"));
			Assert.Null(node.GetParameter("dataRate"));
		}

		[Fact]
		public void EachChangeRecalculatesDataRateWithItsNewValue()
		{
			ChannelNode node;
			VideoChannel channel = UsbChannel(out node);
			// Each handler takes its own quantity from the argument and the rest from the node,
			// which these calls never update: width 640 doubles 180 to 360; height 480 with width
			// back at 320 is again 360, as is 20 fps; quality 50 at 320 × 240 and 10 fps gives
			// 112.5.
			channel.WidthChanged(640);
			Assert.Equal(360.0, DataRate(node), 6);
			channel.HeightChanged(480);
			Assert.Equal(360.0, DataRate(node), 6);
			channel.SampleRateChanged(20);
			Assert.Equal(360.0, DataRate(node), 6);
			channel.JpegQualityChanged(50);
			Assert.Equal(112.5, DataRate(node), 6);
		}

		[Theory]
		[InlineData(91, 798.75)]
		[InlineData(90, 382.5)]
		[InlineData(49, 110.8125)]
		[InlineData(10, 45.0)]
		[InlineData(9, 42.5)]
		public void QualityBandEdges(int quality, double dataRate)
		{
			ChannelNode node;
			// Pairs on each side of 90/91 and 9/10 show the steps between quality bands, all at
			// UsbChannel's 320 × 240 and 10 fps.
			UsbChannel(out node).JpegQualityChanged((byte)quality);
			Assert.Equal(dataRate, DataRate(node), 6);
		}

		[Fact]
		public void RaisingQualityAbove95WarnsOnce()
		{
			ChannelNode node;
			VideoChannel channel = UsbChannel(out node);
			// Changing returns an empty string for 96, so the warning comes only as a status
			// exclamation, and a repeated Changed adds no second one.
			Assert.Equal("", channel.JpegQualityChanging(96));
			channel.JpegQualityChanged(96);
			channel.JpegQualityChanged(96);
			Assert.Equal(new[] { QualityInformation }, node.StatusExclamations);
		}

		[Theory]
		[InlineData(95, 95, 1)]
		[InlineData(96, 97, 0)]
		[InlineData(60, 94, 0)]
		public void WarningOnlyWhenCrossing95(int oldQuality, int newQuality, int warnings)
		{
			ChannelNode node;
			VideoChannel channel = UsbChannel(out node);
			// The old value goes on the node before Changing, and the new one is never written
			// before Changed.
			node.SetParameter("jpegQuality", (byte)oldQuality);
			channel.JpegQualityChanging((byte)newQuality);
			channel.JpegQualityChanged((byte)newQuality);
			Assert.Equal(warnings, node.StatusExclamations.Count);
		}

		[Fact]
		public void StreamSourceIsTheIpCameraAddress()
		{
			Node cameraNode = AddSystem("IP camera", new VideoSystemIPCamera());
			cameraNode.SetParameter(VideoSystemIPCamera.PARAMETER_IP_ADDRESS, 0x7F010203u);
			Node connectorNode = new Node("Connector", cameraNode);
			connectorNode.Attach(new VideoConnectorIPCamera());
			Assert.Equal("127.1.2.3", new ChannelNode("Stream", connectorNode, MalDataType.Video).Attach(new VideoChannelIPCamera()).steamSourceInfo);

			Node usbNode = AddSystem("USB camera", new VideoSystemUSBCamera());
			Assert.Equal("", new ChannelNode("Stream", usbNode, MalDataType.Video).Attach(new VideoChannelIPCamera()).steamSourceInfo);
		}

		[Fact]
		public void ExtenderSettingsAreNotEditable()
		{
			VideoSystemIPCamera camera = new VideoSystemIPCamera();
			VideoSystemVideoExtender extender = new VideoSystemVideoExtender();
			Assert.Equal(true, camera.ipAddressEditable);
			Assert.Equal(true, camera.authenticationEditable);
			Assert.Equal(false, extender.ipAddressEditable);
			Assert.Equal(false, extender.authenticationEditable);
		}

		[Fact]
		public void ListVideoFormatsBeforeAndAfterHardwareInit()
		{
			VideoSystemUSBCamera camera = new VideoSystemUSBCamera();
			Node cameraNode = AddSystem("USB camera", camera);
			cameraNode.SetParameter(VideoSystemUSBCamera.PARAMETER_UNIQUE_ID_STRING, "CAM1");
			Node blankNode = AddSystem("Blank", new VideoSystemUSBCamera());
			blankNode.SetParameter(VideoSystemUSBCamera.PARAMETER_UNIQUE_ID_STRING, "  ");
			Node ipNode = AddSystem("IP camera", new VideoSystemIPCamera());
			// A valid camera, a blank id, a non-USB system and null are mixed to show that
			// listVideoFormats accepts them all.
			IMalNode[] nodes = { cameraNode, blankNode, ipNode, null };

			Assert.True(camera.listVideoFormatsEnabled);
			// An id of only spaces counts as blank.
			Assert.False(((VideoSystemUSBCamera)blankNode.Extension).listVideoFormatsEnabled);
			Assert.Equal(ListRequiresInit, camera.listVideoFormats(nodes));
			// The refusal is also posted as status information on the camera's own node.
			Assert.Equal(new[] { ListRequiresInit }, cameraNode.StatusInformation);
			Assert.Empty(cameraNode.Commands);

			this.configuration.PostInitHardware();
			Assert.Equal("", camera.listVideoFormats(nodes));
			Assert.Single(cameraNode.StatusInformation);
			(uint Id, ushort Length, byte[] Data) command = Assert.Single(cameraNode.Commands);
			Assert.Equal(0x80000000u + 101, command.Id);
			// The length matches the four ASCII bytes of "CAM1".
			Assert.Equal((ushort)4, command.Length);
			Assert.Equal(Encoding.ASCII.GetBytes("CAM1"), command.Data);
			// The blank-id camera sends nothing even after init.
			Assert.Empty(blankNode.Commands);
		}
	}
}
