// Stands in for the host IPEmotion's node tree: plain nodes that keep what the extensions set, trace, report and send.
using System.Collections.Generic;
using System.Linq;
using IPETRONIK.Shared.Types;

namespace IPETRONIK.IPEmotion.Acquisition.MalApi
{
	public class Node : IMalNode
	{
		private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		private readonly List<Node> children = new List<Node>();

		public Node(string name, Node parent)
		{
			this.Name = name;
			this.ParentMalNode = parent;
			if (parent != null)
				parent.children.Add(this);
		}

		public string Name { get; set; }
		public double SampleRate { get; set; }
		public IMalNode ParentMalNode { get; }
		public IMalNodeExtension Extension { get; private set; }

		public List<string> Traces { get; } = new List<string>();
		public List<string> StatusInformation { get; } = new List<string>();
		public List<string> StatusExclamations { get; } = new List<string>();
		public List<(uint Id, ushort Length, byte[] Data)> Commands { get; } = new List<(uint, ushort, byte[])>();

		// As the host does it: the node holds the extension, and the extension is given the node.
		public T Attach<T>(T extension) where T : IMalNodeExtension
		{
			this.Extension = extension;
			extension.MalNode = this;
			return extension;
		}

		public IMalNode MalSystem
		{
			get
			{
				for (IMalNode node = this; node != null; node = node.ParentMalNode)
				{
					if (node.Extension is IMalSystemExtension)
						return node;
				}
				return null;
			}
		}

		public List<IMalNodeExtension> ChildExtensionList
		{
			get { return this.children.Where(child => child.Extension != null).Select(child => child.Extension).ToList(); }
		}

		public object GetParameter(string name)
		{
			object value;
			this.parameters.TryGetValue(name, out value);
			return value;
		}

		public void SetParameter(string name, object value) { this.parameters[name] = value; }
		public void TraceInformation(string text) { this.Traces.Add(text); }
		public void AddStatusInformation(string text) { this.StatusInformation.Add(text); }
		public void AddStatusExclamation(string text) { this.StatusExclamations.Add(text); }
		public void ExecuteCommand(uint commandId, ushort length, byte[] data) { this.Commands.Add((commandId, length, data)); }
	}

	public class ConfigurationNode : Node, IMalConfiguration
	{
		public ConfigurationNode(string name, bool temporary) : base(name, null)
		{
			this.Temporary = temporary;
		}

		public bool Temporary { get; }
	}

	public class ChannelNode : Node, IMalChannel
	{
		public ChannelNode(string name, Node parent, MalDataType dataType) : base(name, parent)
		{
			this.DataType = dataType;
		}

		public MalDataType DataType { get; }
	}
}
