using System;
using System.Windows.Forms;
using BaseLibS.Param;

namespace PerseusLib.Forms
{
    /// <summary>
    /// Read-only view of an activity (or an analysis or visualization): its type, name, run time
    /// and the values of its parameters, with the sub-parameters of the chosen options below them.
    /// </summary>
    public class ActivityPropertiesControl : UserControl
    {
        public ActivityPropertiesControl(Parameters parameters, string typeName, string name, TimeSpan timeSpan)
        {
            Dock = DockStyle.Fill;
            Margin = new Padding(0);
            TreeView tree = new TreeView { Dock = DockStyle.Fill };
            TreeNode root = new TreeNode(typeName + ": " + name);
            root.Nodes.Add("Run time: " + timeSpan.ToString(@"hh\:mm\:ss\.ff"));
            TreeNode parameterNode = root.Nodes.Add("Parameters");
            AddParameters(parameters, parameterNode);
            tree.Nodes.Add(root);
            root.ExpandAll();
            Controls.Add(tree);
        }

        private static void AddParameters(Parameters parameters, TreeNode parent)
        {
            if (parameters == null) return;
            foreach (Parameter p in parameters.ToArray())
            {
                TreeNode node = parent.Nodes.Add(p.Name + ": " + p.StringValue);
                if (p is ParameterWithSubParams<int> choice)
                {
                    AddParameters(choice.GetSubParameters(), node);
                }
                else if (p is ParameterWithSubParams<bool> check)
                {
                    AddParameters(check.GetSubParameters(), node);
                }
            }
        }
    }
}
