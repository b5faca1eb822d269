/*
 * Shows a dropdown of every registered SetVar and outputs the selected setter's value as a literal
 * AST node. The item list is rebuilt whenever GlobalVars raises VarsUpdated or VarsDeleted, and
 * the selection is restored by matching the variable name. The last value seen is cached in
 * _tempVar, so the output keeps a value if the selection is lost. A selection index read from a
 * saved file is held in _tempSelIndex until the first SelectedIndex change, when it becomes a
 * setter reference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CoreNodeModels;
using Dynamo.Graph;
using Dynamo.Graph.Nodes;
using Dynamo.Models;
using ProtoCore.AST.AssociativeAST;

namespace Tallavik.DS.Common
{
    [IsDesignScriptCompatible]
    [NodeName("GetVar")]
    [NodeCategory("Tallavik.GlobalVars.Actions")]
    [NodeDescription("Get global variable by name. If variable not exists then cached value will be returned")]
    [OutPortNames("Value")]
    [OutPortTypes("object")]
    internal class GetVar : DSDropDownBase
    {
        /// <summary>
        /// Last value read from a selected setter; BuildOutputAst uses it when nothing is selected.
        /// </summary>
        private object _tempVar;
        /// <summary>
        /// Index loaded by DeserializeCore; -1 means there is no pending index to apply.
        /// </summary>
        private int _tempSelIndex = -1;
        /// <summary>
        /// Setter kept across list rebuilds so that PopulateItemsCore can reselect it by VarName.
        /// </summary>
        private SetVar _selectedSetter = null;

        public GetVar()
        {
            GlobalVars.VarsUpdated += GlobalVars_VarsUpdated;
            GlobalVars.VarsDeleted += GlobalVars_VarsDeleted;
            PropertyChanged += GetVar_PropertyChanged;

            RegisterAllPorts();
        }

        private void GetVar_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Items.Count > 0 && e.PropertyName == "SelectedIndex")
            {
                // The pending saved index is applied once and cleared before PopulateItems,
                // because the rebuild sets SelectedIndex and raises this handler again.
                if (_tempSelIndex != -1 && _tempSelIndex < Items.Count)
                {
                    _selectedSetter = (Items[_tempSelIndex].Item as SetVar);
                    _tempSelIndex = -1;
                    PopulateItems();
                }
                if (SelectedIndex != -1 && SelectedIndex < Items.Count)
                    _selectedSetter = (Items[SelectedIndex].Item as SetVar);
            }
        }

        private void GlobalVars_VarsDeleted()
        {
            PopulateItems();
        }

        private void GlobalVars_VarsUpdated()
        {
            PopulateItems();
        }

        public override IEnumerable<AssociativeNode> BuildOutputAst(List<AssociativeNode> inputAstNodes)
        {
            AssociativeNode functionCall = AstFactory.BuildNullNode();

            // With no selection or an empty list, the output falls back to the cached value, or to
            // a null node if no value was ever cached.
            if (SelectedIndex != -1 && Items.Count > 0)
            {
                var varSetter = (Items[SelectedIndex].Item as SetVar);
                _tempVar = varSetter.VarObj;

                functionCall = GlobalVars.BuildOutputFromSetterObj(inputAstNodes, functionCall, varSetter.VarObj);
            }
            else
            if (_tempVar != null)
            {
                functionCall = GlobalVars.BuildOutputFromSetterObj(inputAstNodes, functionCall, _tempVar);
            }

            var assign = AstFactory.BuildAssignment(
                GetAstIdentifierForOutputIndex(0), functionCall);

            return new[] { assign };
        }

        protected override SelectionState PopulateItemsCore(string currentSelection)
        {
            Items.Clear();

            // Items is replaced as a whole, and entries are ordered by Name, which is the setter's
            // Desc text.
            Items =
                new ObservableCollection<DynamoDropDownItem>( 
                        GlobalVars.Setters
                        .Select(x => new DynamoDropDownItem(x.Desc, x))
                        .OrderBy(x => x.Name)
                );

            // Reselection goes by VarName, not position: with setters "a : 1" and "b : 2" and b
            // selected, a rebuild after b's value changes still selects index 1; if b is gone the
            // selection becomes -1.
            if (_selectedSetter != null)
            {
                var sel = Items.FirstOrDefault(x => (((SetVar)x.Item).VarName == _selectedSetter.VarName));
                if (sel != null)
                    SelectedIndex = Items.IndexOf(sel);
                else
                    SelectedIndex = -1;
            }
            else
                SelectedIndex = -1;

            // Refreshing the cache here lets the last known value survive a later removal of that
            // setter.
            if (SelectedIndex != -1 && SelectedIndex < Items.Count)
                _tempVar = ((SetVar)Items[SelectedIndex].Item).VarObj;

            State = ElementState.Active;
            return SelectionState.Done;
        }

        public override void Dispose()
        {
            GlobalVars.VarsUpdated -= GlobalVars_VarsUpdated;
            GlobalVars.VarsDeleted -= GlobalVars_VarsDeleted;
            base.Dispose();
        }

        protected override void SerializeCore(System.Xml.XmlElement nodeElement, SaveContext context)
        {
            base.SerializeCore(nodeElement, context);
        }

        protected override void DeserializeCore(System.Xml.XmlElement nodeElement, SaveContext context)
        {
            base.DeserializeCore(nodeElement, context);
            var indexAttrib = nodeElement.Attributes["index"];
            // Only the text before the first colon of the index attribute is used as the pending
            // index.
            string[] args = indexAttrib.Value.Split(':');
            _tempSelIndex = Convert.ToInt32(args[0]);
        }
    }
}
