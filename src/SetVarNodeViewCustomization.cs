/*
 * Adds a SetVarControl, bound to the model, to the SetVar node's input grid, and pushes the typed
 * name into the model when the name box loses keyboard focus.
 */
using System.Windows.Controls;
using Dynamo.Wpf;
using Dynamo.Controls;
using Window = System.Windows.Window;
using CoreNodeModels;
using System.Windows.Input;
using System.Windows;
using System;
using System.Windows.Resources;
using System.Windows.Controls.Primitives;
using Dynamo.Graph.Nodes;
using Dynamo.Nodes;
namespace Tallavik.DS.Common
{
    internal class SetVarNodeViewCustomization : INodeViewCustomization<SetVar>, IDisposable
    {
        private SetVar _model;
        
        public void CustomizeView(SetVar model, NodeView nodeView)
        {
            _model = model;

            SetVarControl ctrl = new SetVarControl(model, nodeView);
            ctrl.DataContext = _model;
            nodeView.inputGrid.Children.Add(ctrl);
            // The name is committed only on focus loss, so typing alone causes no registry updates
            // until the box is left.
            ctrl.nameTextBox.LostKeyboardFocus += TbOnLostKeyboardFocus;
        }

        private void TbOnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
        {
            // VarName must be set before UpdateName, which re-reads the value and registers the
            // node under the current name.
            _model.VarName = ((StringTextBox)sender).Text;
            _model.UpdateName();
        }

        public void Dispose()
        {
        }
    }
}
