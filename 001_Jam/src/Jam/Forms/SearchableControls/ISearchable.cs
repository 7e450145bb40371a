/*
 * Declares an interface exposing a FindDialog and a delegate that returns a bool for a TreeNode
 * and a Regex.
 */
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Jam.Forms.SearchableControls
{
    public interface ISearchable
    {
        FindDialog FindDialog { get; }
    }
   
    public delegate bool NodeSearch(TreeNode node, Regex regularExpression);
}
