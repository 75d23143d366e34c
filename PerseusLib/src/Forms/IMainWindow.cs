using PerseusLibS.Workflow;

namespace PerseusLib.Forms
{
    /// <summary>
    /// What the workflow graph panel needs of the window.
    /// </summary>
    public interface IMainWindow
    {
        PerseusWorkflowModel WorkflowModel { get; }
        bool UseAlternativeNames { get; }

        /// <summary>
        /// Opens the properties of the selected data nodes at a point of the screen.
        /// </summary>
        void EditProperties(float top, float left);

        void ShowMessage(string text);
        void ChangeOrientation();
    }
}
