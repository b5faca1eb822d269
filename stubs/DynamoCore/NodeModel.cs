// Stand-in for the Dynamo host's API, not Dynamo: the node model, its ports and connectors, and
// the node attributes, with only the members this package calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using Dynamo.Graph.Connectors;
using Dynamo.Graph.Nodes;
using ProtoCore.AST.AssociativeAST;

namespace Dynamo.Graph
{
    public enum SaveContext
    {
        File
    }
}

namespace Dynamo.Graph.Nodes
{
    public class IsDesignScriptCompatibleAttribute : Attribute
    {
    }

    /// <summary>
    /// Base of the attributes that describe a node and its ports by text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class NodeTextAttribute : Attribute
    {
        protected NodeTextAttribute(params string[] values)
        {
            Values = values;
        }

        public string[] Values { get; }
    }

    public class NodeNameAttribute : NodeTextAttribute
    {
        public NodeNameAttribute(string name) : base(name) { }
    }

    public class NodeCategoryAttribute : NodeTextAttribute
    {
        public NodeCategoryAttribute(string category) : base(category) { }
    }

    public class NodeDescriptionAttribute : NodeTextAttribute
    {
        public NodeDescriptionAttribute(string description) : base(description) { }
    }

    public class InPortNamesAttribute : NodeTextAttribute
    {
        public InPortNamesAttribute(params string[] names) : base(names) { }
    }

    public class InPortTypesAttribute : NodeTextAttribute
    {
        public InPortTypesAttribute(params string[] types) : base(types) { }
    }

    public class InPortDescriptionsAttribute : NodeTextAttribute
    {
        public InPortDescriptionsAttribute(params string[] descriptions) : base(descriptions) { }
    }

    public class OutPortNamesAttribute : NodeTextAttribute
    {
        public OutPortNamesAttribute(params string[] names) : base(names) { }
    }

    public class OutPortTypesAttribute : NodeTextAttribute
    {
        public OutPortTypesAttribute(params string[] types) : base(types) { }
    }

    public class OutPortDescriptionsAttribute : NodeTextAttribute
    {
        public OutPortDescriptionsAttribute(params string[] descriptions) : base(descriptions) { }
    }

    public enum LacingStrategy
    {
        Disabled
    }

    public enum ElementState
    {
        Active
    }

    public class PortModel
    {
        public PortModel(NodeModel owner)
        {
            Owner = owner;
        }

        public NodeModel Owner { get; internal set; }

        public List<ConnectorModel> Connectors { get; } = new List<ConnectorModel>();
    }

    public abstract class NodeModel : INotifyPropertyChanged
    {
        private static int _count;
        private readonly int _id = ++_count;

        protected NodeModel()
        {
        }

        protected NodeModel(IEnumerable<PortModel> inPorts, IEnumerable<PortModel> outPorts)
        {
            InPorts.AddRange(inPorts);
            OutPorts.AddRange(outPorts);
            foreach (var port in InPorts.Concat(OutPorts))
                port.Owner = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<NodeModel> Modified;

        public List<PortModel> InPorts { get; } = new List<PortModel>();

        public List<PortModel> OutPorts { get; } = new List<PortModel>();

        public LacingStrategy ArgumentLacing { get; set; }

        public ElementState State { get; set; }

        /// <summary>
        /// True while the node waits to run in the next run; a new node starts flagged.
        /// </summary>
        internal bool IsModified { get; set; } = true;

        /// <summary>
        /// Makes one port per name given in the type's InPortNames and OutPortNames attributes.
        /// </summary>
        protected void RegisterAllPorts()
        {
            // Ports made here carry no name, type or description, unlike Dynamo, whose
            // RegisterAllPorts builds them from these attributes.
            foreach (var name in GetType().GetCustomAttribute<InPortNamesAttribute>()?.Values ?? new string[0])
                InPorts.Add(new PortModel(this));
            foreach (var name in GetType().GetCustomAttribute<OutPortNamesAttribute>()?.Values ?? new string[0])
                OutPorts.Add(new PortModel(this));
        }

        /// <summary>
        /// Flags the node to run in the next run and tells the nodes that listen to it.
        /// </summary>
        public void MarkNodeAsModified(bool forceExecute = false)
        {
            // forceExecute is ignored in this stub. In Dynamo a true value also asks for the node
            // to be executed even when nothing upstream changed.
            IsModified = true;
            Modified?.Invoke(this);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes);

        public AssociativeNode GetAstIdentifierForOutputIndex(int outputIndex)
        {
            // This stub names identifiers by a running count per process, whereas Dynamo derives
            // them from the node's GUID.
            return new CodeNode(string.Format("var_{0}_{1}", _id, outputIndex));
        }

        /// <summary>
        /// Called when a connector ending at this node is made.
        /// </summary>
        protected internal virtual void OnConnectorAdded(ConnectorModel obj)
        {
        }

        public XmlElement Serialize(XmlDocument xmlDoc, SaveContext context)
        {
            // Only the element name and what SerializeCore adds are written here. Dynamo's base
            // node also saves its GUID, name and position.
            var element = xmlDoc.CreateElement(GetType().FullName);
            SerializeCore(element, context);
            return element;
        }

        public void Deserialize(XmlElement nodeElement, SaveContext context)
        {
            DeserializeCore(nodeElement, context);
        }

        protected virtual void SerializeCore(XmlElement element, SaveContext context)
        {
        }

        protected virtual void DeserializeCore(XmlElement nodeElement, SaveContext context)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}

namespace Dynamo.Graph.Connectors
{
    public class ConnectorModel
    {
        public ConnectorModel(PortModel start, PortModel end)
        {
            Start = start;
            End = end;
            start.Connectors.Add(this);
            end.Connectors.Add(this);
            end.Owner.OnConnectorAdded(this);
        }

        public event Action Deleted;

        public PortModel Start { get; }

        public PortModel End { get; }

        public void Delete()
        {
            Start.Connectors.Remove(this);
            End.Connectors.Remove(this);
            Deleted?.Invoke();
        }
    }
}
