// Stand-in for the Dynamo host's API, not Dynamo: the drop-down base and the input nodes that this
// package reads, and the DateTime function their code calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Dynamo.Graph;
using Dynamo.Graph.Nodes;
using ProtoCore.AST.AssociativeAST;

namespace CoreNodeModels
{
    public enum SelectionState
    {
        Done
    }

    public class DynamoDropDownItem
    {
        public DynamoDropDownItem(string name, object item)
        {
            Name = name;
            Item = item;
        }

        public string Name { get; }

        public object Item { get; }
    }

    public abstract class DSDropDownBase : NodeModel
    {
        private int _selectedIndex = -1;

        protected DSDropDownBase()
        {
            PopulateItems();
        }

        public ObservableCollection<DynamoDropDownItem> Items { get; set; } = new ObservableCollection<DynamoDropDownItem>();

        /// <summary>
        /// -1 is none. Every set is announced and flags the node to run again.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
                MarkNodeAsModified();
            }
        }

        public void PopulateItems()
        {
            PopulateItemsCore(SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex].Name : "");
        }

        protected abstract SelectionState PopulateItemsCore(string currentSelection);

        /// <summary>
        /// Writes the attribute index as -1, or INDEX:NAME of the selected item.
        /// </summary>
        protected override void SerializeCore(XmlElement element, SaveContext context)
        {
            base.SerializeCore(element, context);
            element.SetAttribute("index", SelectedIndex == -1 ? "-1" : SelectedIndex + ":" + Items[SelectedIndex].Name);
        }
    }
}

namespace CoreNodeModels.Input
{
    /// <summary>
    /// An input node with one output port that assigns its value as a literal.
    /// </summary>
    public abstract class InputNode<T> : NodeModel
    {
        private T _value;

        protected InputNode()
        {
            OutPorts.Add(new PortModel(this));
        }

        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                // This stub raises no PropertyChanged when Value is set, unlike Dynamo's input
                // nodes, which announce the new value.
                _value = value;
                MarkNodeAsModified();
            }
        }

        protected abstract AssociativeNode BuildLiteral();

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            return new[] { AstFactory.BuildAssignment(GetAstIdentifierForOutputIndex(0), BuildLiteral()) };
        }
    }

    public class BoolSelector : InputNode<bool>
    {
        protected override AssociativeNode BuildLiteral()
        {
            return AstFactory.BuildBooleanNode(Value);
        }
    }

    public class String : InputNode<string>
    {
        protected override AssociativeNode BuildLiteral()
        {
            return AstFactory.BuildStringNode(Value);
        }
    }

    public class IntegerSlider : InputNode<int>
    {
        protected override AssociativeNode BuildLiteral()
        {
            return AstFactory.BuildIntNode(Value);
        }
    }

    public class DoubleInput : InputNode<double>
    {
        protected override AssociativeNode BuildLiteral()
        {
            return AstFactory.BuildDoubleNode(Value);
        }
    }

    public class DoubleSlider : InputNode<double>
    {
        protected override AssociativeNode BuildLiteral()
        {
            return AstFactory.BuildDoubleNode(Value);
        }
    }

    public class DateTime : InputNode<System.DateTime>
    {
        protected override AssociativeNode BuildLiteral()
        {
            var parts = new[] { Value.Year, Value.Month, Value.Day, Value.Hour, Value.Minute, Value.Second, Value.Millisecond };
            return AstFactory.BuildFunctionCall<int, int, int, int, int, int, int, System.DateTime>(
                DSCore.DateTime.ByDateAndTime, parts.Select(part => AstFactory.BuildIntNode(part)).ToList());
        }
    }
}

namespace DSCore
{
    public static class DateTime
    {
        public static System.DateTime ByDateAndTime(int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            return new System.DateTime(year, month, day, hour, minute, second, millisecond);
        }
    }
}
