/*
 * Keeps a shared registry of SetVar nodes that have both a name and a value, and turns those
 * values into literal AST nodes for GetVar. A SetVar watches the node on its input connector. On
 * connection, upstream modification or rename, it re-reads the value from that node's model,
 * registers or unregisters itself in GlobalVars, and notifies its view. GlobalVars then raises
 * VarsUpdated or VarsDeleted, so every GetVar rebuilds its list. The node's own output just passes
 * its input through, and only VarName is saved with the node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Dynamo.Controls;
using Dynamo.Graph;
using Dynamo.Graph.Nodes;
using Dynamo.Graph.Connectors;
using Dynamo.Models;
using Dynamo.Wpf;
using ProtoCore.AST.AssociativeAST;
using DSCore;
using CoreNodeModels.Input;

namespace Tallavik.DS.Common
{
    delegate void VarsUpdatedDelegate();
    delegate void VarDeletedDelegate();
    internal static class GlobalVars
    {
        /// <summary>
        /// Shared by every SetVar and GetVar instance; Set keeps each setter in the list at most
        /// once.
        /// </summary>
        public static List<SetVar> Setters = new List<SetVar>();
        
        public static event VarsUpdatedDelegate VarsUpdated;
        private static void OnVarsUpdated()
        {
            VarsUpdatedDelegate handler = VarsUpdated;
            if (handler != null)
            {
                handler();
            }
        }

        public static event VarDeletedDelegate VarsDeleted;
        private static void OnVarsDeleted()
        {
            VarDeletedDelegate handler = VarsDeleted;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Set raises VarsUpdated even when the node is already listed, so a value change on a
        /// registered setter still refreshes listeners.
        /// </summary>
        public static void Set(SetVar node)
        {
            if (!Setters.Contains(node))
            {
                Setters.Add(node);
            }

            OnVarsUpdated();
        }

        /// <summary>
        /// VarsDeleted is raised only when the node was actually removed; deleting a node that is
        /// not listed raises nothing.
        /// </summary>
        public static void Del(SetVar node)
        {
            if (Setters.Contains(node))
            {
                Setters.Remove(node);
                OnVarsDeleted();
            }
        }

        /// <summary>
        /// Rename only raises VarsUpdated; the caller then re-runs SetValue, which registers or
        /// unregisters the node.
        /// </summary>
        public static void Rename(string varName, SetVar node)
        {
            OnVarsUpdated();
        }

        /// <summary>
        /// Types other than bool, int, double, string and DateTime return functionCall unchanged,
        /// so callers pass a null node as the default; a boxed value has one runtime type, so at
        /// most one branch matches.
        /// </summary>
        public static AssociativeNode BuildOutputFromSetterObj(List<AssociativeNode> inputAstNodes, AssociativeNode functionCall, object varObj)
        {
            if (varObj is bool)
                functionCall = AstFactory.BuildBooleanNode((bool)varObj);
            if (varObj is int)
                functionCall = AstFactory.BuildIntNode((int)varObj);
            if (varObj is double)
                functionCall =
                    AstFactory.BuildDoubleNode((double)varObj);
            if (varObj is string)
                functionCall =
                    AstFactory.BuildStringNode((string)varObj);
            // A DateTime becomes a call to DSCore.DateTime.ByDateAndTime with seven integer
            // components, from year down to millisecond.
            if (varObj is System.DateTime)
            {
                System.DateTime dateTime = (System.DateTime)varObj;
                var year = AstFactory.BuildIntNode(dateTime.Year);
                var month = AstFactory.BuildIntNode(dateTime.Month);
                var day = AstFactory.BuildIntNode(dateTime.Day);
                var hour = AstFactory.BuildIntNode(dateTime.Hour);
                var minute = AstFactory.BuildIntNode(dateTime.Minute);
                var second = AstFactory.BuildIntNode(dateTime.Second);
                var millisecond = AstFactory.BuildIntNode(dateTime.Millisecond);
                functionCall =
                    AstFactory.BuildFunctionCall<int, int, int, int, int, int, int, System.DateTime>(
                    DSCore.DateTime.ByDateAndTime, new List<AssociativeNode>{year,month,day,hour,minute,second,millisecond });
            }
            return functionCall;
        }
    }
    [IsDesignScriptCompatible]
    [NodeName("SetVar")]
    [NodeCategory("Tallavik.GlobalVars.Actions")]
    [NodeDescription("Set global variable by name and value")]
    [InPortNames("Value")]
    [InPortTypes("object")]
    [OutPortNames("Value")]
    [OutPortTypes("object")]
    internal class SetVar : NodeModel
    {
        /// <summary>
        /// Upstream node of the most recently added input connector; its Modified event drives
        /// SetValue.
        /// </summary>
        private NodeModel _objNode;
        
        public object VarObj
        {
            get;
            set;
        }

        /// <summary>
        /// Desc is the dropdown label; for example, VarName "w" with value 3 gives "w : 3", and it
        /// is null while either part is missing.
        /// </summary>
        public string Desc {
            get
            {
                if (!string.IsNullOrEmpty(VarName) && VarObj != null)
                    return string.Format("{0} : {1}",VarName, VarObj);
                else
                    return null;
            }
        }

        public string VarName {
            get;
            set;
        }

        public SetVar()
        {
            // VarName starts empty, so a new node stays unregistered until a name is entered.
            VarName = "";
            RegisterAllPorts();
        }

        protected override void OnConnectorAdded(ConnectorModel obj)
        {
            obj.Deleted += ObjConnector_Deleted;
            // The upstream node is captured before SetValue so that its value can be read as soon
            // as the connection is made.
            _objNode = obj.Start.Owner;
            _objNode.Modified += _objNode_Modified;
            SetValue();
            base.OnConnectorAdded(obj);
        }

        private void _objNode_Modified(NodeModel obj)
        {
            SetValue();
        }

        private void ObjConnector_Deleted()
        {
            // Clears the link and the value and updates the view's label, removing the node from
            // the registry only when it has a name.
            if (!string.IsNullOrEmpty(VarName))
                GlobalVars.Del(this);
            _objNode.Modified -= _objNode_Modified;
            _objNode = null;
            VarObj = null;
            RaisePropertyChanged("Desc");
        }

        /// <summary>
        /// Reads the value straight from the upstream node model, so only the listed input node
        /// types produce a value; any other upstream node leaves VarObj null and the node is
        /// unregistered.
        /// </summary>
        void SetValue()
        {
            // Resetting VarObj first means a missing upstream node or name, or an upstream type
            // not listed below, leaves it null.
            VarObj = null;
            if (_objNode == null || string.IsNullOrEmpty(VarName))
            {
                GlobalVars.Del(this);
                return;
            }
            if (_objNode is BoolSelector)
            {
                VarObj = ((BoolSelector)_objNode).Value;
            }
            else
            if (_objNode is CoreNodeModels.Input.String)
            {
                VarObj = ((CoreNodeModels.Input.String)_objNode).Value;
            }
            else
            if (_objNode is IntegerSlider)
            {
                VarObj = ((IntegerSlider)_objNode).Value;
            }
            else
            if (_objNode is DoubleInput)
            {
                VarObj = ((DoubleInput)_objNode).Value;
            }
            else
            if (_objNode is DoubleSlider)
            {
                VarObj = ((DoubleSlider)_objNode).Value;
            }
            else
            if (_objNode is CoreNodeModels.Input.DateTime)
            {
                VarObj = ((CoreNodeModels.Input.DateTime)_objNode).Value;
            }

            // A setter is registered only while it has both a name and a recognized value.
            if (VarObj != null)
                GlobalVars.Set(this);
            else
                GlobalVars.Del(this);

            RaisePropertyChanged("Desc");
            
            // Marks the node as modified so it is re-executed on the next run.
            MarkNodeAsModified(true);
        }

        /// <summary>
        /// The output is a direct assignment of input 0; the registry value comes from the upstream
        /// model, not from this AST.
        /// </summary>
        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            var assign = AstFactory.BuildAssignment(
                GetAstIdentifierForOutputIndex(0), inputAstNodes[0]);

            return new List<AssociativeNode> {assign};
        }

        protected override void SerializeCore(XmlElement element, SaveContext context)
        {
            base.SerializeCore(element, context);
            // The name is saved as text in a child element named after System.String's full type
            // name.
            var nameElement = element.OwnerDocument.CreateElement(typeof(string).FullName);
            nameElement.InnerText = VarName;
            element.AppendChild(nameElement);
        }

        protected override void DeserializeCore(XmlElement nodeElement, SaveContext context)
        {
            base.DeserializeCore(nodeElement, context);

            foreach (var subNode in nodeElement.ChildNodes.Cast<XmlNode>().Where(subNode => subNode.Name.Equals(typeof(string).FullName)))
            {
                var attributes = subNode.Attributes;
                // A value attribute takes precedence over inner text; if several matching children
                // exist, the last one wins.
                VarName = ((attributes != null) && (attributes["value"] != null)) ? attributes["value"].Value : subNode.InnerText;
            }
        }

        /// <summary>
        /// Called by the view when the name box loses focus; VarName must already hold the new
        /// text.
        /// </summary>
        public void UpdateName()
        {
            GlobalVars.Rename(VarName,this);
            SetValue();
        }
    }
}
