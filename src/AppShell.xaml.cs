/*
 * A shell page that only loads its markup-defined layout.
 */
using Belbeza.Views;

namespace Belbeza
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
