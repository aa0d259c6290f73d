/*
 * Defines a wizard window that owns a list of steps and keeps them on one shared data context.
 * Whenever its own data context changes, each step in Steps receives the new value. Steps are
 * found by Id through the extension method.
 */
using System.Collections.Generic;
using System.Windows;

namespace Garveno.Client.Windows
{
    /// <summary>Wizard弹窗--用于指导用户按步骤录入数据</summary>
    public class WizardWindow : Window
    {
        /// <summary>Wizard步骤窗口的名称ID</summary>
        public string Id { get; set; }

        /// <summary>当前Wizard步骤集合</summary>
        public List<WizardStep> Steps { get; set; } = new List<WizardStep>();

        /// <summary>默认构造函数</summary>
        public WizardWindow() => DataContextChanged += WizardWindow_DataContextChanged;

        /// <summary>构造函数</summary>
        /// <param name="dataContext">要和Window绑定的实体对象</param>
        public WizardWindow(object dataContext)
        {
            DataContext = dataContext;
            DataContextChanged += WizardWindow_DataContextChanged;
        }

        /// <summary>切换数据对象时的处理</summary>
        private void WizardWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only steps already in Steps when the change happens are updated; a step added later
            // keeps its own context until the next change.
            foreach (var step in Steps)
            {
                //把实体对象分配个每个步骤
                step.DataContext = DataContext;
            }
        }

        /// <summary>获取指定ID的步骤</summary>
        public WizardStep GetStep(string id) => WizardExtensions.GetStep(this, id);
    }
}
