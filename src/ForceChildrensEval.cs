/*
 * Passes its single input through unchanged. After each completed evaluation of the workspace
 * model, its view customization marks this node and every node fed by its output as modified, so
 * they run again on the next run. The customization keeps the model and view given to
 * CustomizeView and removes its handler in Dispose.
 */
using System;
using System.Collections.Generic;
using Dynamo.Controls;
using Dynamo.Graph;
using Dynamo.Graph.Nodes;
using Dynamo.Models;
using Dynamo.Wpf;
using ProtoCore.AST.AssociativeAST;
using DSCore;

namespace Tallavik.DS.Common
{
    [IsDesignScriptCompatible]
    [NodeName("ForceChildrensEval")]
    [NodeCategory("Tallavik.Execution.Actions")]
    [NodeDescription("Force child nodes execution on next workspace running iteration")]
    [InPortNames("passObject")]
    [InPortTypes("string")]
    [OutPortNames("passObject")]
    [OutPortTypes("string")]
    internal class ForceChildrensEval : NodeModel
    {
        public ForceChildrensEval()
        {
            RegisterAllPorts();
        }
        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            var assign = AstFactory.BuildAssignment(
                GetAstIdentifierForOutputIndex(0), inputAstNodes[0]);

            return new List<AssociativeNode> { assign };
        }
    }    
    
    internal class ForceChildrensEvalNodeViewCustomization : INodeViewCustomization<ForceChildrensEval>, IDisposable

    {
        private ForceChildrensEval _nodeModel;
        private NodeView _nodeView;
        public void CustomizeView(ForceChildrensEval model, NodeView nodeView)
        {
            _nodeModel = model;
            _nodeView = nodeView;
            // The handler is attached to the workspace-wide model, so it fires after every
            // evaluation, not only those involving this node, and Dispose must remove it.
            _nodeView.ViewModel.DynamoViewModel.Model.EvaluationCompleted += Model_EvaluationCompleted;
        }

        private void Model_EvaluationCompleted(object sender, Dynamo.Models.EvaluationCompletedEventArgs e)
        {
            _nodeModel.MarkNodeAsModified(true);
            // Only connectors on output 0 are followed, so only direct children are marked, not
            // nodes further downstream.
            foreach (var con in _nodeModel.OutPorts[0].Connectors)
                con.End.Owner.MarkNodeAsModified(true);
        }

        public void Dispose()
        {
            _nodeView.ViewModel.DynamoViewModel.Model.EvaluationCompleted -= Model_EvaluationCompleted;
        }
    }
}
