/*
 * Tests SetVar and GetVar in a live graph model. A SetVar with a name and a known input node
 * registers in the static GlobalVars.Setters list and passes its input through. Each GetVar lists
 * the registered setters and emits the chosen one's value as a literal. Both kinds of node keep
 * their choices through save and load. Each test gets a fresh model, and the setter list is
 * emptied before each test so registrations never carry over.
 */
using System.Linq;
using System.Xml;
using CoreNodeModels.Input;
using Dynamo.Graph;
using Dynamo.Graph.Connectors;
using Dynamo.Graph.Nodes;
using Dynamo.Models;
using Xunit;

// GlobalVars is static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tallavik.DS.Common.Tests
{
    public class GlobalVarsTests
    {
        /// <summary>
        /// The seconds are given but the milliseconds are zero, which is why the expected
        /// ByDateAndTime literal ends in 0.
        /// </summary>
        private static readonly System.DateTime Date = new System.DateTime(2026, 12, 13, 10, 20, 30);
        private readonly DynamoModel _model = new DynamoModel();

        public GlobalVarsTests()
        {
            // xUnit makes a new instance of the class for every test, so this runs before each
            // one.
            GlobalVars.Setters.Clear();
        }

        private T Add<T>(T node) where T : NodeModel
        {
            _model.Nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Wires the input into a new setter and names it as the name box does.
        /// </summary>
        private SetVar Setter(string name, NodeModel input)
        {
            var setter = Add(new SetVar());
            new ConnectorModel(Add(input).OutPorts[0], setter.InPorts[0]);
            setter.VarName = name;
            setter.UpdateName();
            return setter;
        }

        private GetVar Getter(int selectedIndex)
        {
            var getter = Add(new GetVar());
            getter.SelectedIndex = selectedIndex;
            return getter;
        }

        private string Code(NodeModel node)
        {
            // Run builds only flagged nodes, so Single throws unless the node was flagged since
            // the last run. Each call also clears every flag, which is why the tests expect
            // changes to re-flag the nodes that depend on them.
            return _model.Run().Single(r => r.Node == node).Code.Single().ToString();
        }

        private string Output(NodeModel node)
        {
            var code = Code(node);
            // Keeps the right-hand side of "lhs = rhs;". For example, "var_3_0 = 7;" gives "7".
            return code.Substring(code.IndexOf(" = ") + 3).TrimEnd(';');
        }

        [Fact]
        public void SetVarRegistersItsNamedInputAndPassesItThrough()
        {
            var input = new IntegerSlider { Value = 5 };
            var setter = Setter("width", input);

            Assert.Same(setter, Assert.Single(GlobalVars.Setters));
            // Desc is the name, " : ", then the input's value.
            Assert.Equal("width : 5", setter.Desc);
            Assert.Equal(setter.GetAstIdentifierForOutputIndex(0) + " = " + input.GetAstIdentifierForOutputIndex(0) + ";", Code(setter));
        }

        [Fact]
        public void SetVarTakesTheValueOfEachInputNodeType()
        {
            var cases = new (NodeModel Input, object Value)[]
            {
                (new BoolSelector { Value = true }, true),
                (new String { Value = "text" }, "text"),
                (new IntegerSlider { Value = 7 }, 7),
                (new DoubleInput { Value = 1.5 }, 1.5),
                (new DoubleSlider { Value = 2.5 }, 2.5),
                (new DateTime { Value = Date }, Date),
            };

            foreach (var c in cases)
                Assert.Equal(c.Value, Setter("v", c.Input).VarObj);
            // All six setters share the name "v" and all are registered, so a duplicate name does
            // not replace an earlier setter.
            Assert.Equal(6, GlobalVars.Setters.Count);
        }

        [Fact]
        public void SetVarWithoutNameOrKnownInputRegistersNothing()
        {
            // Four ways to end up unregistered: an empty name, an input that is not an input node,
            // a name cleared after registering, and a non-input node wired into the same port.
            Setter("", new IntegerSlider { Value = 1 });
            Setter("other", new ForceChildsEval());
            var cleared = Setter("cleared", new IntegerSlider { Value = 2 });
            cleared.VarName = "";
            cleared.UpdateName();
            var rewired = Setter("rewired", new IntegerSlider { Value = 3 });
            // The earlier connector from the slider stays on the port, yet this second connector
            // alone is enough to drop the registration.
            new ConnectorModel(Add(new ForceChildsEval()).OutPorts[0], rewired.InPorts[0]);

            Assert.Empty(GlobalVars.Setters);
        }

        [Fact]
        public void GetVarListsSettersSortedByDesc()
        {
            Setter("b", new IntegerSlider { Value = 2 });
            var getter = Getter(-1);
            Setter("a", new IntegerSlider { Value = 1 });

            // The getter was made before "a" existed and still lists it first, so its items
            // refresh as setters register and stay sorted by Desc.
            Assert.Equal(new[] { "a : 1", "b : 2" }, getter.Items.Select(i => i.Name));
        }

        [Fact]
        public void GetVarOutputsTheSelectedValueAsLiteral()
        {
            var cases = new (NodeModel Input, string Literal)[]
            {
                (new BoolSelector { Value = true }, "true"),
                (new IntegerSlider { Value = 7 }, "7"),
                (new DoubleInput { Value = 1.5 }, "1.5"),
                (new String { Value = "text" }, "\"text\""),
                (new DateTime { Value = Date }, "DSCore.DateTime.ByDateAndTime(2026, 12, 13, 10, 20, 30, 0)"),
            };

            foreach (var c in cases)
            {
                // Cleared on every pass so that index 0 is this case's setter.
                GlobalVars.Setters.Clear();
                Setter("v", c.Input);
                Assert.Equal(c.Literal, Output(Getter(0)));
            }
        }

        [Fact]
        public void GetVarWithNothingSelectedOrCachedOutputsNull()
        {
            // With no selection and no value cached from a selection, the output is the null
            // literal.
            Assert.Equal("null", Output(Getter(-1)));
        }

        [Fact]
        public void GetVarFollowsItsSetter()
        {
            var input = new IntegerSlider { Value = 1 };
            var setter = Setter("b", input);
            var getter = Getter(0);
            // This first run caches the value and clears the flags. The Output call below then
            // only works if changing the slider re-flags the getter.
            _model.Run();

            input.Value = 2;
            Assert.Equal("2", Output(getter));

            setter.VarName = "c";
            setter.UpdateName();
            // Renaming changes the item's text, but the selection stays on the same setter object.
            Assert.Same(setter, getter.Items[getter.SelectedIndex].Item);

            Setter("a", new IntegerSlider { Value = 9 });
            // The new "a : 9" sorts ahead of "c : 2", so the followed setter moves to index 1 and
            // the selection moves with it.
            Assert.Equal(1, getter.SelectedIndex);
            Assert.Same(setter, getter.Items[1].Item);
        }

        [Fact]
        public void DisconnectedSetterUnregistersAndGetVarKeepsTheLastValue()
        {
            var input = new IntegerSlider { Value = 4 };
            Setter("v", input);
            var getter = Getter(0);
            _model.Run();

            // Deleting the only connector unregisters the setter and resets the selection to -1.
            // The getter still outputs 4, the value cached by the earlier run.
            input.OutPorts[0].Connectors[0].Delete();

            Assert.Empty(GlobalVars.Setters);
            Assert.Equal(-1, getter.SelectedIndex);
            Assert.Equal("4", Output(getter));
        }

        [Fact]
        public void SetVarNameIsSavedAndLoaded()
        {
            var doc = new XmlDocument();
            var loaded = new SetVar();

            loaded.Deserialize(new SetVar { VarName = "width" }.Serialize(doc, SaveContext.File), SaveContext.File);
            Assert.Equal("width", loaded.VarName);

            // Besides its own saved form, the name is also read from a child element named
            // System.String with a value attribute.
            var element = doc.CreateElement("SetVar");
            var name = doc.CreateElement(typeof(string).FullName);
            name.SetAttribute("value", "height");
            element.AppendChild(name);
            loaded.Deserialize(element, SaveContext.File);
            Assert.Equal("height", loaded.VarName);
        }

        [Fact]
        public void LoadedGetVarSelectsItsSavedIndexOnceTheSettersExist()
        {
            Setter("a", new IntegerSlider { Value = 1 });
            Setter("b", new IntegerSlider { Value = 2 });
            var saved = Getter(1).Serialize(new XmlDocument(), SaveContext.File);
            // The saved index is the position, a colon, then the item's Desc: "1" and "b : 2".
            Assert.Equal("1:b : 2", saved.GetAttribute("index"));
            // Emptied so that the loaded getter starts with no setters to match.
            GlobalVars.Setters.Clear();

            var getter = Add(new GetVar());
            getter.Deserialize(saved, SaveContext.File);
            Setter("a", new IntegerSlider { Value = 1 });
            // With only "a" registered, position 1 does not exist yet, so nothing is selected.
            Assert.Equal(-1, getter.SelectedIndex);
            Setter("b", new IntegerSlider { Value = 2 });
            // Once "b : 2" is registered at position 1, the saved choice is applied.
            Assert.Equal(1, getter.SelectedIndex);
        }
    }
}
