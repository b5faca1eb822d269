/*
 * Hosts the variable-name box for SetVar; the constructor only loads the XAML and does not keep
 * the model or view arguments.
 */
using System.Windows.Controls;
using Dynamo.Wpf;
using Dynamo.Controls;
using Window = System.Windows.Window;
using CoreNodeModels;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Controls.Primitives;
using Dynamo.Graph.Nodes;
using Dynamo.UI;
using Dynamo.ViewModels;

namespace Tallavik.DS.Common
{
    public partial class SetVarControl : UserControl
    {
        public SetVarControl(NodeModel model, IViewModelView<NodeViewModel> nodeUI)
        {
            InitializeComponent();
        }
        
    }
}
