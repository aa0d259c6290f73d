/*
 * Defines a window that serves as one step of a wizard. When ParentWizardWindow is set, showing
 * the step modally shows the parent window instead. The step's data context is handed up to the
 * parent, and any later data context the parent receives is copied back down to the step. Without
 * a parent the step behaves as an ordinary modal window.
 */
using System.Windows;

namespace Garveno.Client.Windows
{
    /// <summary>Wizard向导步骤--参考 ToastNotification、MessageBox和ToastNotification实现的一个类似的弹窗显示策略</summary>
    public class WizardStep : Window
    {
        /// <summary>Wizard步骤窗口的名称ID</summary>
        public string Id { get; set; }

        /// <summary>默认构造</summary>
        public WizardStep() => DataContextChanged += WizardStep_DataContextChanged;

        /// <summary>构造函数</summary>
        /// <param name="dataContext">要和Window绑定的实体对象</param>
        public WizardStep(object dataContext)
        {
            DataContext = dataContext;
            DataContextChanged += WizardStep_DataContextChanged;
        }

        /// <summary>切换对象的时候重新为实体绑定事件处理</summary>
        private void WizardStep_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public WizardWindow ParentWizardWindow { get; set; }

        /// <summary>显示模态窗口</summary>
        public new bool? ShowDialog()
        {
            // With no parent, the step shows itself as a normal dialog and returns its own result.
            if (ParentWizardWindow == null) return base.ShowDialog();

            // Giving the parent this context also fires the parent's own handler, which copies it
            // to every step already in the parent's Steps list.
            ParentWizardWindow.DataContext = DataContext;
            // The handler of an earlier call is removed first, so repeated calls keep one handler
            // on the parent.
            ParentWizardWindow.DataContextChanged -= Parent_DataContextChanged;
            ParentWizardWindow.DataContextChanged += Parent_DataContextChanged;
            return ParentWizardWindow.ShowDialog();
        }

        /// <summary>
        /// Keeps this step following any data context the parent is given while shown or
        /// afterwards.
        /// </summary>
        private void Parent_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => DataContext = e.NewValue;
    }

    /// <summary>实体规则管理</summary>
    public class EntityRules
    {
        /// <summary>构造函数中进行属性监视</summary>
        public EntityRules(object entity) { }
    }
}
