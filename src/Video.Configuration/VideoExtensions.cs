/*
 * Extension classes that attach video behaviour to nodes of a MAL node tree: configuration,
 * systems, connectors and channels. VideoConfiguration keeps the last non-temporary configuration
 * in a static field, which USB cameras read before sending a list-formats command. It also tracks
 * whether acquisition is running and passes PostInitHardware on to child system extensions, which
 * is what lets USB cameras list formats. Connector and system extensions pass InitAfterUserCreate
 * on to their children, where channels rename themselves after their system. VideoChannel
 * recomputes a dataRate text parameter whenever mode, resolution, JPEG quality or sample rate
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IPETRONIK.IPEmotion.Acquisition.MalApi;
using IPETRONIK.Shared.Types;
using Video.Configuration.Properties;

namespace Video
{
	/// <summary>
	/// Command codes add an offset to a category bit; the configuration bit is the top bit of a
	/// 32-bit value, so ListAvailableFormats is 0x80000000 + 101.
	/// </summary>
	internal class CommandId
	{
		private const uint CommandBitAcquisition = 0x40000000;
		private const uint CommandBitConfiguration = 0x80000000;
		public const uint UpdateAcquisitionConfig = CommandBitConfiguration + 100;
		public const uint ListAvailableFormats = CommandBitConfiguration + 101;
	}

	public class VideoConfiguration : IMalConfigurationExtension, IMalNodeExtension
	{
		private bool isMeasuring = false;
		/// <summary>
		/// Static, so it is shared by every VideoConfiguration instance; the MalNode setter writes
		/// it and VideoSystemUSBCamera.listVideoFormats reads it.
		/// </summary>
		private static IMalConfiguration lastNonTemporaryMalConfiguration = null;

		public bool IsMeasuring
		{
			get { return this.isMeasuring; }
		}

		public static IMalConfiguration GetLastNonTemporaryMalConfiguration()
		{
			return lastNonTemporaryMalConfiguration;
		}
		
		// MalNode Eigenschaft
		IMalNode malNode;
		public IMalNode MalNode { 
			get { 
				return this.malNode; }
			// Expects a non-null node, because the setter calls TraceInformation on it straight
			// away.
			set { 
				this.malNode = value;
				this.malNode.TraceInformation("DIAGNOSTICS mode");
				
				// Temporary configurations are not recorded and leave the previously stored one in
				// place.
				IMalConfiguration malConfiguration = this.malNode as IMalConfiguration;
				if (malConfiguration != null)
					if (malConfiguration.Temporary == false)
						lastNonTemporaryMalConfiguration = malConfiguration;
			}
		} 
		
		// MalNodeExtension Interface ---------------------------------------------
		public void InitAfterUserCreate(){ }
		public void InitAfterLoad(){ }
		public void CleanupBeforeUserDelete(){ }
		
		// MalConfiguration Interface ---------------------------------------------			  
		public void PostDetectHardware() { }   
		public void PreInitHardware() { }                    
		/// <summary>
		/// Only child extensions that are VideoSystemBase instances receive the call; other child
		/// extensions are skipped.
		/// </summary>
		public void PostInitHardware()
		{
			foreach (IMalNodeExtension extension in this.MalNode.ChildExtensionList)
			{
				VideoSystemBase system = extension as VideoSystemBase;
				if (system != null)
					system.PostInitHardware();
			}
		}
		public void PreResetHardware() { }                    
		public void PostResetHardware() { }                  
		public void PreSyncHardware() { }                     
		public void PostSyncHardware() { }                   
		
		// MalConfiguration Interface - AcquisitionControl ------------------------
		public void PreStartAcquisition() { }              
		/// <summary>
		/// isMeasuring changes only in the Post hooks, so between PreStart and PostStart it still
		/// reads false.
		/// </summary>
		public void PostStartAcquisition() { this.isMeasuring = true; }            
		public void PreStopAcquisition() { }              
		public void PostStopAcquisition() { this.isMeasuring = false; }
		
	};
	
	public class VideoConnectorBase : IMalNodeExtension
	{
		// MalNode Eigenschaft
		protected IMalNode malNode;
		public IMalNode MalNode { 
			get { return malNode; }
			set { malNode = value; } 
		}

		// MalNodeExtension Interface ---------------------------------------------
		public void InitAfterUserCreate()
		{ 
			// Passes the creation event on to each child extension, so systems and channels below
			// a connector run their own naming logic.
			foreach (IMalNodeExtension child in this.MalNode.ChildExtensionList)
			{
				child.InitAfterUserCreate();
			}
		}
		public void InitAfterLoad(){ }
		public void CleanupBeforeUserDelete(){ }
	}

	public class VideoConnectorIPCamera : VideoConnectorBase
	{

	}

	public class VideoConnectorVideoExtender : VideoConnectorBase
	{
		private const ushort PortNumberBase = 1234;

		/// <summary>
		/// Counts the VideoConnectorVideoExtender siblings in the parent's child list up to and
		/// including this one, and adds that count to 1233. For example, the third extender in the
		/// list gets port 1236. If no extender is counted, the result is 0. The value is returned
		/// as a boxed ushort.
		/// </summary>
		public virtual object portNumber
		{
			get
			{
				List<IMalNodeExtension> list = MalNode.ParentMalNode.ChildExtensionList;
				ushort port = PortNumberBase - 1;
				ushort index = 0;
				foreach (IMalNodeExtension extension in list)
				{
					if (extension is VideoConnectorVideoExtender)
					{
						index++;
						if (extension == this)
						{
							break;
						}
					}
				}

				if (index > 0)
				{
					port += index;
				}
				else
				{
					port = 0;
				}

				return port;
			}
		}
	}

	public class VideoChannelBase : IMalNodeExtension
	{
		// MalNode Eigenschaft
		protected IMalNode malNode;
		public IMalNode MalNode
		{
			get { return malNode; }
			set { malNode = value; }
		}

		// MalNodeExtension Interface -------------------------------------------
		public virtual void InitAfterUserCreate()
		{
			// The channel is renamed after its system, e.g. "Video" on system "Cam" becomes "Video
			// (Cam)".
			IMalNode hardware = MalNode.MalSystem;
			string name = MalNode.Name;
			string systemName = hardware.Name;
			string newName = string.Format("{0} ({1})", name, systemName);
			MalNode.Name = newName;
		}

		public void InitAfterLoad() { }
		public void CleanupBeforeUserDelete() { }

		public virtual string JpegQualityChanging(byte newValue)
		{
			return string.Empty;
		}

		public virtual void JpegQualityChanged(byte newValue)
		{
		}

		public virtual void SampleRateChanged(double newValue)
		{
		}

		public virtual object frameRate
		{
			get
			{
				return malNode.SampleRate;
			}
			set
			{
				double val;
				// The value must be a string; text that does not parse as a double leaves the
				// sample rate unchanged.
				if (double.TryParse((string)value, out val))
				{
					malNode.SampleRate = val;
				}
			}
		}

		public virtual object frameRateInfo
		{
			get
			{
				return string.Format(Resources.FPS_STRING, malNode.SampleRate);
			}
		}


		/// <summary>
		/// Image settings are hidden for CoaxPressel channels; this assumes the node is an
		/// IMalChannel.
		/// </summary>
		public virtual bool IsImageSettingsVisible
		{
			get
			{
				IMalPacket packet = this.MalNode as IMalPacket;
				return ((IMalChannel)packet).DataType != MalDataType.CoaxPressel;
			}
		}
	}

	public class VideoChannel : VideoChannelBase
	{
		/// <summary>
		/// Three presets set resolution and quality; any other mode returns without changing
		/// parameters. Mode 1 also forces the sample rate to 10.
		/// </summary>
		public void ModeChanged(ushort newValue)
		{
			int resWidth = 0;
			int resHeight = 0;
			byte quality = 0;
			switch (newValue)
			{
				case 0:
					resWidth = 320;
					resHeight = 240;
					quality = 50;
					break;
				case 1:
					resWidth = 160;
					resHeight = 120;
					quality = 40;
					malNode.SampleRate = 10;
					break;
				case 2:
					resWidth = 640;
					resHeight = 480;
					quality = 60;
					break;
				default:
					return;
			}
			malNode.SetParameter("resolutionWidth", resWidth);
			malNode.SetParameter("resolutionHeight", resHeight);
			malNode.SetParameter("jpegQuality", quality);
			// Quality is read back from the node after it has been written, rather than taken from
			// the local variable.
			CalcDataRate(resWidth, resHeight, (byte)malNode.GetParameter("jpegQuality"), malNode.SampleRate);
		}

		public void WidthChanged(int newValue)
		{
			CalcDataRate(newValue, (int)malNode.GetParameter("resolutionHeight"), (byte)malNode.GetParameter("jpegQuality"), malNode.SampleRate);
		}
		public void HeightChanged(int newValue)
		{
			CalcDataRate((int)malNode.GetParameter("resolutionWidth"), newValue, (byte)malNode.GetParameter("jpegQuality"), malNode.SampleRate);
		}
		
		/// <summary>
		/// Carries the decision from JpegQualityChanging into the following JpegQualityChanged
		/// call, so the two must be called in that order.
		/// </summary>
		private bool qualityInformation = false;
		/// <summary>
		/// Flags a warning when the new value is 95 or more and the stored value is 95 or less. For
		/// example, going from 90 to 97 sets the flag, while going from 96 to 98 does not. It
		/// always returns an empty string.
		/// </summary>
		public override string JpegQualityChanging(byte newValue)
		{
			qualityInformation = false;
			if (newValue < 95)
			{
				return string.Empty;
			}
			byte quality = (byte)malNode.GetParameter("jpegQuality");
			if (quality > 95)
			{
				return string.Empty;
			}
			qualityInformation = true;
			return string.Empty;
		}

		public override void JpegQualityChanged(byte newValue)
		{
			CalcDataRate((int)malNode.GetParameter("resolutionWidth"), (int)malNode.GetParameter("resolutionHeight"), newValue, malNode.SampleRate);
			// The exclamation is added once and the flag is then cleared, so later changes do not
			// repeat it.
			if (qualityInformation)
			{
				malNode.AddStatusExclamation(Resources.QUALITY_INFORMATION);
				qualityInformation = false;
			}
		}

		public override void SampleRateChanged(double newValue)
		{
			CalcDataRate((int)malNode.GetParameter("resolutionWidth"), (int)malNode.GetParameter("resolutionHeight"), (byte)malNode.GetParameter("jpegQuality"), newValue);
		}

		/// <summary>
		/// Estimates a compressed rate from the raw 3-byte-per-pixel frame size, scaled by a
		/// piecewise-linear quality factor. For example, 320x240 at quality 50 and 10 fps gives a
		/// factor of 0.05, so 230400 × 0.05 × 10 / 1024 = 112.5 kB/s.
		/// </summary>
		private void CalcDataRate(int width, int height, byte quality, double sampleRate)
		{
			double multiplier;
			if (quality > 90)
			{
				multiplier = 0.005 * quality - 0.1;
			}
			else if (quality >= 50)
			{
				multiplier = 0.003 * quality - 0.1;
			}
			else if (quality >= 10)
			{
				multiplier = 0.00075 * quality + 0.0125;
			}
			else
			{
				// Below quality 10 the factor is small, e.g. about 0.0089 at quality 0.
				multiplier = (0.1 / 90.0 * quality + 0.8 / 90.0);
			}

			double dataRate = width * height * 3 * multiplier * sampleRate / 1024;
			// The value is written without rounding, using the default double formatting.
			string text = string.Format("{0} kB/s", dataRate);
			malNode.SetParameter("dataRate", text);
		}
	}

	public class VideoChannelIPCamera : VideoChannelBase
	{
		public override void InitAfterUserCreate()
		{
			// Uses the parent node's name here, whereas the base class uses MalSystem.
			IMalNode hardware = MalNode.ParentMalNode;
			string name = MalNode.Name;
			string systemName = hardware.Name;
			// If the set name contains '-' cut it of.
			int splitter = name.LastIndexOf('-');
			if (splitter <= 0)
			{
				splitter = name.Length;
			}
			string newName = string.Format("{0}({1})", name.Substring(0, splitter), systemName);
			MalNode.Name = newName;
		}
		/// <summary>
		/// Returns an empty string unless the node's system extension is a VideoSystemIPCamera.
		/// </summary>
		public string steamSourceInfo
		{
			get
			{
				string info = string.Empty;
				if (MalNode != null && MalNode.MalSystem != null)
				{
					VideoSystemIPCamera camera = MalNode.MalSystem.Extension as VideoSystemIPCamera;
					if (camera != null)
					{
						string ipAddressString = string.Empty;
						uint intIpAddress = camera.IpAddress;
						
						try
						{
							Byte[] ipBytes = BitConverter.GetBytes(intIpAddress);
							// BitConverter uses machine byte order, so on a little-endian machine
							// index 3 is the most significant byte and the address prints high
							// byte first.
							ipAddressString = string.Format("{0}.{1}.{2}.{3}", ipBytes[3], ipBytes[2], ipBytes[1], ipBytes[0]);
						}
						catch (Exception)
						{
							ipAddressString = string.Empty;
						}
						info = ipAddressString;
					}
				}
				return info;
			}
		}
	}

	public class VideoSystemBase : IMalSystemExtension, IMalNodeExtension
	{
		// MalNode Eigenschaft
		protected IMalNode malNode;
		public IMalNode MalNode
		{
			get { return malNode; }
			set { malNode = value; }
		}

		// MalNodeExtension Interface
		public virtual void InitAfterUserCreate()
		{ 
			foreach (IMalNodeExtension child in this.MalNode.ChildExtensionList)
			{
				child.InitAfterUserCreate();
			}
		}
		
		public void InitAfterLoad(){ }
		
		public void CleanupBeforeUserDelete(){ }

		public virtual void PostInitHardware() { }

		/// <summary>
		/// Both editable flags default to true as boxed bools; VideoSystemVideoExtender overrides
		/// them to false.
		/// </summary>
		public virtual object ipAddressEditable
		{
			get
			{
				bool result = true;
				return result;
			}
		}

		public virtual object authenticationEditable
		{
			get
			{
				bool result = true;
				return result;
			}
		}
	}

	public class VideoSystemUSBCamera : VideoSystemBase
	{
		public const string PARAMETER_UNIQUE_ID_STRING = "uniqueIdString";

		public string UniqueIdString
		{
			get
			{
				// A missing parameter (null) becomes an empty string, which disables format
				// listing.
				return Convert.ToString(malNode.GetParameter(PARAMETER_UNIQUE_ID_STRING));
			}
		}
		
		public virtual bool listVideoFormatsEnabled
		{
			get
			{
				bool enabled = false;
				if (!string.IsNullOrWhiteSpace(this.UniqueIdString) && this.UniqueIdString.Length > 0)
				{
					enabled = true;
				}
				return enabled;
			}
		}

		public override void PostInitHardware()
		{
			// The gate is cleared before the base call, which is empty here.
			this.HardwareInitialisationRequiredToListVideoFormat = false;
			base.PostInitHardware();
		}
		
		/// <summary>
		/// Starts true; only PostInitHardware clears it, and no shown code sets it back.
		/// </summary>
		protected bool HardwareInitialisationRequiredToListVideoFormat = true;

		/// <summary>
		/// The gate checked here is this instance's, not each target camera's. When it is open and
		/// a non-temporary configuration has been recorded, each node whose extension is an enabled
		/// USB camera receives ListAvailableFormats with its unique ID as the payload. The result
		/// is an empty string unless the gate blocks the call.
		/// </summary>
		public virtual string listVideoFormats(IMalNode[] nodes)
		{
			string result = string.Empty;
			byte[] messageBuffer = null;
			UInt16 messageLength = 0;
			
			if (this.HardwareInitialisationRequiredToListVideoFormat)
			{
				this.MalNode.AddStatusInformation(Resources.LIST_VIDEO_FORMATS_REQUIRES_HARDWARE_INITIALIZATION);
				return Resources.LIST_VIDEO_FORMATS_REQUIRES_HARDWARE_INITIALIZATION;
			}

			IMalNode malConfiguration = VideoConfiguration.GetLastNonTemporaryMalConfiguration();
			if (malConfiguration != null)
			{
				foreach (IMalNode node in nodes)
				{
					if (node != null)
					{
						VideoSystemUSBCamera camera = node.Extension as VideoSystemUSBCamera;
						if ((camera != null) && camera.MalNode != null
							&& camera.listVideoFormatsEnabled)
						{
							messageBuffer = Encoding.ASCII.GetBytes(camera.UniqueIdString);
							// IDs longer than 65535 bytes make Convert.ToUInt16 throw an
							// OverflowException.
							messageLength = Convert.ToUInt16(messageBuffer.Length);
							node.ExecuteCommand(CommandId.ListAvailableFormats, messageLength, messageBuffer);
						}
					}
				}
			}

			return result;
		}
	}
	
	public class VideoSystemIPCamera : VideoSystemBase
	{
		public const string PARAMETER_IP_ADDRESS = "ipAddress";
		
		public UInt32 IpAddress
		{
			get
			{
				// A null parameter converts to 0.
				return Convert.ToUInt32(malNode.GetParameter(PARAMETER_IP_ADDRESS));
			}
		}
	}

	public class VideoSystemVideoExtender : VideoSystemBase
	{
		/// <summary>
		/// Video extender systems lock both the IP address and the authentication settings against
		/// editing.
		/// </summary>
		public override object ipAddressEditable
		{
			get
			{
				bool result = false;
				return result;
			}
		}

		public override object authenticationEditable
		{
			get
			{
				bool result = false;
				return result;
			}
		}
	}
}
