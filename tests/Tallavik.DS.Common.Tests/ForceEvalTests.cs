/*
 * Checks both force nodes the same way, through their view customizations. Once a customization is
 * attached, each run flags the force node and its direct child to build again. After the
 * customization is disposed, that stops.
 */
using System.Linq;
using CoreNodeModels.Input;
using Dynamo.Controls;
using Dynamo.Graph.Connectors;
using Dynamo.Graph.Nodes;
using Dynamo.Models;
using Dynamo.ViewModels;
using Dynamo.Wpf;
using Xunit;

namespace Tallavik.DS.Common.Tests
{
    public class ForceEvalTests
    {
        [Fact]
        public void ForceChildsEvalReRunsItselfAndItsChildren()
        {
            CheckForceNode(new ForceChildsEval(), new ForceChildsEvalNodeViewCustomization());
        }

        [Fact]
        public void ForceChildrensEvalReRunsItselfAndItsChildren()
        {
            CheckForceNode(new ForceChildrensEval(), new ForceChildrensEvalNodeViewCustomization());
        }

        /// <summary>
        /// Wires input, force node, child and grandchild in a row; the unnamed setters only pass
        /// their input on.
        /// </summary>
        private static void CheckForceNode<T>(T force, INodeViewCustomization<T> customization) where T : NodeModel
        {
            var model = new DynamoModel();
            var input = new IntegerSlider { Value = 3 };
            var child = new SetVar();
            var grandchild = new SetVar();
            model.Nodes.AddRange(new NodeModel[] { input, force, child, grandchild });
            new ConnectorModel(input.OutPorts[0], force.InPorts[0]);
            new ConnectorModel(force.OutPorts[0], child.InPorts[0]);
            new ConnectorModel(child.OutPorts[0], grandchild.InPorts[0]);
            customization.CustomizeView(force, new NodeView(new NodeViewModel(new DynamoViewModel(model))));

            // New nodes start flagged, so the first run builds every node. The force node's code
            // only assigns its input's identifier to its own output.
            var code = model.Run().Single(r => r.Node == force).Code.Single().ToString();
            Assert.Equal(force.GetAstIdentifierForOutputIndex(0) + " = " + input.GetAstIdentifierForOutputIndex(0) + ";", code);
            // Run clears each flag it consumes, so only nodes flagged again after the first run
            // appear here: the force node and its child, not the input or the grandchild.
            Assert.Equal(new NodeModel[] { force, child }, model.Run().Select(r => r.Node));

            customization.Dispose();
            // This run still builds what the previous run flagged before disposal. The run after
            // it must then find nothing flagged, which shows the re-flagging has stopped.
            model.Run();
            Assert.Empty(model.Run());
        }
    }
}
