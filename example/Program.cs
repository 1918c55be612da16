/*
 * Prints what the Video extensions leave on a small tree, reading it back from the stub nodes'
 * parameters, traces, status lists and recorded commands. Order matters: each camera's channels
 * exist before its InitAfterUserCreate renames them, formats are listed once before and once after
 * PostInitHardware, and a quality change runs Changing, then the parameter write, then Changed.
 * The expected values follow the cases in ExtensionTests.
 */
using System;
using System.Linq;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
using Video;

// Does IPEmotion's part: builds the node tree, attaches the extensions and calls them in the host's order.
internal class Program
{
	private static void Main()
	{
		// Non-temporary, so attaching VideoConfiguration registers it as the last non-temporary
		// configuration and traces the one "DIAGNOSTICS mode" line that Single() later reads.
		ConfigurationNode configurationNode = new ConfigurationNode("Configuration", false);
		VideoConfiguration configuration = configurationNode.Attach(new VideoConfiguration());

		Node usbNode = new Node("USB camera", configurationNode);
		// Set before use: a blank id leaves format listing disabled, and after hardware init this
		// id's ASCII bytes become the command data.
		usbNode.SetParameter(VideoSystemUSBCamera.PARAMETER_UNIQUE_ID_STRING, "CAM0815");
		VideoSystemUSBCamera usbCamera = usbNode.Attach(new VideoSystemUSBCamera());
		ChannelNode usbChannelNode = new ChannelNode("Video", usbNode, MalDataType.Video);
		VideoChannel usbChannel = usbChannelNode.Attach(new VideoChannel());

		Node ipNode = new Node("IP camera", configurationNode);
		ipNode.SetParameter(VideoSystemIPCamera.PARAMETER_IP_ADDRESS, (uint)0x7F000001);
		VideoSystemIPCamera ipCamera = ipNode.Attach(new VideoSystemIPCamera());
		Node ipConnectorNode = new Node("Connector", ipNode);
		ipConnectorNode.Attach(new VideoConnectorIPCamera());
		ChannelNode ipChannelNode = new ChannelNode("Stream-1", ipConnectorNode, MalDataType.CoaxPressel);
		VideoChannelIPCamera ipChannel = ipChannelNode.Attach(new VideoChannelIPCamera());

		Node extenderNode = new Node("Video extender", configurationNode);
		VideoSystemVideoExtender extender = extenderNode.Attach(new VideoSystemVideoExtender());
		VideoConnectorVideoExtender portA = new Node("Port A", extenderNode).Attach(new VideoConnectorVideoExtender());
		VideoConnectorVideoExtender portB = new Node("Port B", extenderNode).Attach(new VideoConnectorVideoExtender());

		Console.WriteLine("configuration: trace \"{0}\", last non-temporary is this one: {1}", configurationNode.Traces.Single(), VideoConfiguration.GetLastNonTemporaryMalConfiguration() == configurationNode);

		usbCamera.InitAfterUserCreate();
		ipCamera.InitAfterUserCreate();
		Console.WriteLine("created: \"{0}\", \"{1}\"", usbChannelNode.Name, ipChannelNode.Name);

		// Arguments evaluate left to right, so listVideoFormats adds its "must be initialized"
		// status message before StatusInformation.Single() reads it.
		Console.WriteLine("list formats enabled: {0}; before hardware init returns \"{1}\", status \"{2}\"", usbCamera.listVideoFormatsEnabled, usbCamera.listVideoFormats(new IMalNode[] { usbNode }), usbNode.StatusInformation.Single());
		configuration.PostInitHardware();
		Console.WriteLine("hardware initialised");
		// Now expected to return an empty string and send exactly one command, id 0x80000000 +
		// 101, printed as 80000065.
		string listed = usbCamera.listVideoFormats(new IMalNode[] { usbNode });
		(uint Id, ushort Length, byte[] Data) command = usbNode.Commands.Single();
		Console.WriteLine("after hardware init returns \"{0}\", command 0x{1:X8}, length {2}, bytes {3}", listed, command.Id, command.Length, BitConverter.ToString(command.Data));

		usbChannel.frameRate = "25";
		usbChannel.frameRate = "fast";
		Console.WriteLine("frame rate {0}, info \"{1}\"", usbChannel.frameRate, usbChannel.frameRateInfo);

		usbChannel.ModeChanged(2);
		Console.WriteLine("mode 2: {0}x{1}, quality {2}, data rate {3}", usbChannelNode.GetParameter("resolutionWidth"), usbChannelNode.GetParameter("resolutionHeight"), usbChannelNode.GetParameter("jpegQuality"), usbChannelNode.GetParameter("dataRate"));

		// SampleRateChanged takes the rate from its argument but width, height and quality from
		// the node, so 1800 kB/s at 25 fps becomes 1800 × 30 / 25 = 2160.
		usbChannelNode.SampleRate = 30;
		usbChannel.SampleRateChanged(30);
		Console.WriteLine("at 30 fps: data rate {0}", usbChannelNode.GetParameter("dataRate"));

		// Changing runs while the node still holds quality 60 from mode 2, which gives the single
		// exclamation that Single() needs.
		usbChannel.JpegQualityChanging(96);
		usbChannelNode.SetParameter("jpegQuality", (byte)96);
		usbChannel.JpegQualityChanged(96);
		Console.WriteLine("quality 96: data rate {0}, status exclamation \"{1}\"", usbChannelNode.GetParameter("dataRate"), usbChannelNode.StatusExclamations.Single());

		Console.WriteLine("image settings visible: USB channel {0}, CoaxPressel channel {1}", usbChannel.IsImageSettingsVisible, ipChannel.IsImageSettingsVisible);
		Console.WriteLine("stream source: \"{0}\"", ipChannel.steamSourceInfo);
		Console.WriteLine("extender ports: {0}, {1}", portA.portNumber, portB.portNumber);
		Console.WriteLine("editable ip address/authentication: IP camera {0}/{1}, video extender {2}/{3}", ipCamera.ipAddressEditable, ipCamera.authenticationEditable, extender.ipAddressEditable, extender.authenticationEditable);

		Console.Write("measuring: {0}", configuration.IsMeasuring);
		configuration.PostStartAcquisition();
		Console.Write(" -> {0}", configuration.IsMeasuring);
		configuration.PostStopAcquisition();
		Console.WriteLine(" -> {0}", configuration.IsMeasuring);
	}
}
