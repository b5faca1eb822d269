// Stand-in for the Dynamo host's WPF API, not Dynamo: the node view and view models a view
// customization is handed, and the text box SetVar's name box uses.
using System;
using System.Windows.Controls;
using Dynamo.Graph.Nodes;
using Dynamo.Models;
using Dynamo.UI;
using Dynamo.ViewModels;

namespace Dynamo.UI
{
    public interface IViewModelView<out T>
    {
        T ViewModel { get; }
    }
}

namespace Dynamo.ViewModels
{
    public class DynamoViewModel
    {
        public DynamoViewModel(DynamoModel model)
        {
            Model = model;
        }

        public DynamoModel Model { get; }
    }

    public class NodeViewModel
    {
        public NodeViewModel(DynamoViewModel dynamoViewModel)
        {
            DynamoViewModel = dynamoViewModel;
        }

        public DynamoViewModel DynamoViewModel { get; }
    }
}

namespace Dynamo.Controls
{
    /// <summary>
    /// A plain class rather than a control, so that it can be made where WPF does not run; the
    /// grid is made on first use.
    /// </summary>
    public class NodeView : IViewModelView<NodeViewModel>
    {
        private Grid _inputGrid;

        public NodeView(NodeViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public NodeViewModel ViewModel { get; }

        public Grid inputGrid
        {
            get
            {
                return _inputGrid ??= new Grid();
            }
        }
    }
}

namespace Dynamo.Wpf
{
    public interface INodeViewCustomization<in T> : IDisposable where T : NodeModel
    {
        void CustomizeView(T model, Dynamo.Controls.NodeView nodeView);
    }
}

namespace Dynamo.Nodes
{
    public class StringTextBox : TextBox
    {
    }
}
