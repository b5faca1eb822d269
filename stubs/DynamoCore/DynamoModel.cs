// Stand-in for the Dynamo host's API, not Dynamo: the open graph and its run. No DesignScript is
// executed; the code the nodes build is the run's result.
using System;
using System.Collections.Generic;
using System.Linq;
using Dynamo.Graph.Nodes;
using ProtoCore.AST.AssociativeAST;

namespace Dynamo.Models
{
    public class EvaluationCompletedEventArgs : EventArgs
    {
    }

    public class DynamoModel
    {
        public List<NodeModel> Nodes { get; } = new List<NodeModel>();

        public event EventHandler<EvaluationCompletedEventArgs> EvaluationCompleted;

        /// <summary>
        /// Builds the code of each flagged node, in order, from the identifiers of its upstream
        /// outputs (null where a port has no connector), clears its flag, then raises
        /// EvaluationCompleted.
        /// </summary>
        public List<(NodeModel Node, List<AssociativeNode> Code)> Run()
        {
            var built = new List<(NodeModel Node, List<AssociativeNode> Code)>();
            foreach (var node in Nodes.Where(node => node.IsModified))
            {
                var inputs = node.InPorts
                    .Select(port => port.Connectors.Select(con => con.Start).FirstOrDefault())
                    .Select(start => start == null
                        ? AstFactory.BuildNullNode()
                        : start.Owner.GetAstIdentifierForOutputIndex(start.Owner.OutPorts.IndexOf(start)))
                    .ToList();
                built.Add((node, node.BuildOutputAst(inputs).ToList()));
                node.IsModified = false;
            }

            EvaluationCompleted?.Invoke(this, new EvaluationCompletedEventArgs());
            return built;
        }
    }
}
