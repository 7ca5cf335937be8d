// Small replacement of outside code: the tree-grid row base that the program's backup list
// derives from, with only the members the program uses. Not the original library.
using System.Collections.ObjectModel;

namespace Common.Wpf.Data
{
    /// <summary>
    /// A row of a tree grid: its child rows, and whether it has any to expand.
    /// </summary>
    public class TreeGridElement
    {
        public ObservableCollection<TreeGridElement> Children { get; } = new ObservableCollection<TreeGridElement>();

        public bool HasChildren { get; set; }
    }
}
