/*
 * Passes its single input through unchanged as its output, and after every graph evaluation marks
 * itself and each node fed by its output as modified so they run again on the next evaluation. The
 * view customization subscribes to the model's EvaluationCompleted event in CustomizeView and
 * unsubscribes in Dispose.
 */
using System.Collections.Generic;
using Dynamo.Controls;
using Dynamo.Graph.Connectors;
using Dynamo.Graph.Nodes;
using Dynamo.Models;
using Dynamo.Wpf;
using Newtonsoft.Json;
using ProtoCore.AST.AssociativeAST;

namespace Tallavik.DS.Common
{
    [IsDesignScriptCompatible]
    [NodeName("ForceChildsEval")]
    [NodeCategory("Tallavik.Execution.Actions")]
    [NodeDescription("Force child nodes execution on next workspace running iteration")]
    [InPortNames("passObject")]
    [InPortTypes("object")]
    [InPortDescriptions("Pass object")]
    [OutPortNames("passObject")]
    [OutPortTypes("object")]
    [OutPortDescriptions("Pass object")]
    internal class ForceChildsEval : NodeModel
    {
        public ForceChildsEval()
        {
            RegisterAllPorts();
            ArgumentLacing = LacingStrategy.Disabled;
        }

        [JsonConstructor]
        public ForceChildsEval(IEnumerable<PortModel> Inports, IEnumerable<PortModel> Outports) : base(Inports, Outports)
        {
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            // Binds output 0 directly to the AST of input 0, so the value reaches children as is;
            // indexing input 0 relies on the one input port registered by the attributes.
            var assign = AstFactory.BuildAssignment(
                GetAstIdentifierForOutputIndex(0),
                inputAstNodes[0]);
            return new[] { assign };
        }
    }

    internal class ForceChildsEvalNodeViewCustomization : INodeViewCustomization<ForceChildsEval>
    {
        private ForceChildsEval _nodeModel;
        private NodeView _nodeView;

        public void CustomizeView(ForceChildsEval model, NodeView nodeView)
        {
            _nodeModel = model;
            _nodeView = nodeView;
            // The handler reads both fields, so they are assigned before subscribing.
            _nodeView.ViewModel.DynamoViewModel.Model.EvaluationCompleted += Model_EvaluationCompleted;
        }

        private void Model_EvaluationCompleted(object sender, EvaluationCompletedEventArgs e)
        {
            // Only direct children on output 0 are marked; nodes further downstream are not
            // touched here.
            _nodeModel.MarkNodeAsModified(true);

            // Update next connected nodes (force them to evaluate on next ws eval iteration)
            foreach (var childConnector in _nodeModel.OutPorts[0].Connectors)
            {
                childConnector.End.Owner.MarkNodeAsModified(true);
            }
        }

        public void Dispose()
        {
            // Without this removal the model keeps referencing this object and the handler keeps
            // firing after the view is gone.
            _nodeView.ViewModel.DynamoViewModel.Model.EvaluationCompleted -= Model_EvaluationCompleted;
        }
    }
}
