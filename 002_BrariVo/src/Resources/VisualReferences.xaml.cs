using System.Windows;
using System.Windows.Controls;

namespace BrariVo.Resources
{
	/// <summary>
	/// Interaction logic for VisualReferences.xaml
	/// </summary>
	public partial class VisualReferences : ResourceDictionary
	{
        /// <summary>
        /// Empty constructor; the matching XAML dictionary declares no resources.
        /// </summary>
        public VisualReferences()
		{
		}
    }
}
