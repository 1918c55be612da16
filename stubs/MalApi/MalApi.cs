// Stands in for the host IPEmotion's MAL API: only the types and members that Video.Configuration uses.
using System.Collections.Generic;

namespace IPETRONIK.Shared.Types
{
	public enum MalDataType
	{
		Video,
		CoaxPressel
	}
}

namespace IPETRONIK.IPEmotion.Acquisition.MalApi
{
	using IPETRONIK.Shared.Types;

	public interface IMalNode
	{
		string Name { get; set; }
		double SampleRate { get; set; }
		IMalNode ParentMalNode { get; }
		IMalNode MalSystem { get; }
		IMalNodeExtension Extension { get; }
		List<IMalNodeExtension> ChildExtensionList { get; }
		object GetParameter(string name);
		void SetParameter(string name, object value);
		void TraceInformation(string text);
		void AddStatusInformation(string text);
		void AddStatusExclamation(string text);
		void ExecuteCommand(uint commandId, ushort length, byte[] data);
	}

	public interface IMalConfiguration : IMalNode
	{
		bool Temporary { get; }
	}

	public interface IMalPacket : IMalNode
	{
	}

	public interface IMalChannel : IMalPacket
	{
		MalDataType DataType { get; }
	}

	public interface IMalNodeExtension
	{
		IMalNode MalNode { get; set; }
		void InitAfterUserCreate();
		void InitAfterLoad();
		void CleanupBeforeUserDelete();
	}

	public interface IMalSystemExtension
	{
	}

	public interface IMalConfigurationExtension
	{
		void PostDetectHardware();
		void PreInitHardware();
		void PostInitHardware();
		void PreResetHardware();
		void PostResetHardware();
		void PreSyncHardware();
		void PostSyncHardware();
		void PreStartAcquisition();
		void PostStartAcquisition();
		void PreStopAcquisition();
		void PostStopAcquisition();
	}
}
