/*
 * A MenuItem subclass that adds no members of its own.
 */
namespace QuareFen.Wpf.Controls.MenuItems
{
	public class SeparatorMenuItem : System.Windows.Controls.MenuItem
	{

	}
}
