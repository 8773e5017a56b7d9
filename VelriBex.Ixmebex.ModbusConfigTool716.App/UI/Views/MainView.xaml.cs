using System.Windows.Controls;
using VelriBex.Ixmebex.ModbusConfigTool716.App.UI.ViewModels;

namespace VelriBex.Ixmebex.ModbusConfigTool716.App.UI.Views
{
    /// <summary>
    /// The main view of the add-in.
    /// </summary>
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainView"/> class.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the view to the specified view model.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public void SetDataContext(MainViewModel viewModel)
        {
            DataContext = viewModel;
        }
    }
}
