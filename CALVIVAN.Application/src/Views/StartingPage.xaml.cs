/*
 * Code-behind whose constructor only loads the markup-defined content through InitializeComponent.
 */
using System.Windows.Controls;

namespace CALVIVAN.Application.Views
{
    public partial class StartingPage
    {
        public StartingPage()
        {
            InitializeComponent();
        }   
    }
}
