/*
 * Fills the About dialog from the assembly's metadata: the product attribute gives the name shown
 * in the title and label, and the assembly version gives the version line.
 */
using System.Reflection;
using System.Windows.Forms;

namespace Dorlavio
{
    /// <summary>
    /// Shows the program's name and version, as the assembly gives them.
    /// </summary>
    public partial class AboutBox1 : Form
    {
        public AboutBox1()
        {
            InitializeComponent();
            Assembly assembly = typeof(AboutBox1).Assembly;
            AssemblyProductAttribute product = (AssemblyProductAttribute)assembly.GetCustomAttribute(typeof(AssemblyProductAttribute));
            // Without an AssemblyProduct attribute, the assembly's simple name stands in as the
            // product name.
            string productName = product != null ? product.Product : assembly.GetName().Name;
            this.Text = "About " + productName;
            productNameLabel.Text = productName;
            versionLabel.Text = "Version " + assembly.GetName().Version;
        }
    }
}
