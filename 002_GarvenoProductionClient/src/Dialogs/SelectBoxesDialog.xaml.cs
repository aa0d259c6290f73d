/*
 * Lets the user pick MaterialBox items from a supplied list and returns them through SelectedBoxes
 * when the dialog is confirmed. Selection lives on each box's IsSelected flag, which the command
 * handlers change in place, so the caller's box objects are modified directly. MaterialBoxes must
 * be set before any command runs. AllowMultiSelect defaults to false and gates only the select-all
 * and invert commands.
 */
using Garveno.ProductionClient.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Garveno.ProductionClient.Dialogs
{
    public partial class SelectBoxesDialog : Window
    {
        public static readonly DependencyProperty AllowMultiSelectProperty = DependencyProperty.Register("AllowMultiSelect", typeof(bool), typeof(SelectBoxesDialog));
        public static readonly DependencyProperty MaterialBoxesProperty = DependencyProperty.Register("MaterialBoxes", typeof(List<MaterialBox>), typeof(SelectBoxesDialog));

        public SelectBoxesDialog()
        {
            InitializeComponent();
        }

        public bool AllowMultiSelect
        {
            get { return (bool)GetValue(AllowMultiSelectProperty); }
            set { SetValue(AllowMultiSelectProperty, value); }
        }

        public List<MaterialBox> MaterialBoxes
        {
            get { return (List<MaterialBox>)GetValue(MaterialBoxesProperty); }
            set { SetValue(MaterialBoxesProperty, value); }
        }

        /// <summary>
        /// Null until OK succeeds, then holds only the boxes whose IsSelected was true at that
        /// moment.
        /// </summary>
        public List<MaterialBox> SelectedBoxes { get; private set; }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var selectedBoxes = MaterialBoxes.Where(mb => mb.IsSelected).ToList();

            // With nothing selected, OK is ignored and the dialog stays open; for example, three
            // boxes with two flagged give a two-item SelectedBoxes and DialogResult true.
            if (selectedBoxes.Any())
            {
                SelectedBoxes = selectedBoxes;

                DialogResult = true;
                Close();
            }
        }

        private void DialogCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Clears every flag even when AllowMultiSelect is false.
        /// </summary>
        private void ClearSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var item in MaterialBoxes)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Flips each flag, so true, false, false becomes false, true, true; this does nothing in
        /// single-select mode.
        /// </summary>
        private void InverseSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (AllowMultiSelect)
            {
                foreach (var item in MaterialBoxes)
                {
                    item.IsSelected = !item.IsSelected;
                }
            }
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SelectAll();
        }

        public void SelectAll()
        {
            if (AllowMultiSelect)
            {
                foreach (var item in MaterialBoxes)
                {
                    item.IsSelected = true;
                }
            }
        }
    }
}
