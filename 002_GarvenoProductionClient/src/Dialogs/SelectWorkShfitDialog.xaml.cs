/*
 * Shows a set of work shifts and lets the user confirm one, which the caller reads from
 * SelectedWorkShift when DialogResult is true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.Dialogs
{
    public partial class SelectWorkShfitDialog : Window
    {
        public static readonly DependencyProperty WorkShiftsProperty = DependencyProperty.Register("WorkShifts", typeof(IEnumerable<WorkShift>), typeof(SelectWorkShfitDialog));
        /// <summary>
        /// Holds the chosen shift; it stays null until one is set, and the OK command depends on
        /// it.
        /// </summary>
        public static readonly DependencyProperty SelectedWorkShiftProperty = DependencyProperty.Register("SelectedWorkShift", typeof(WorkShift), typeof(SelectWorkShfitDialog));

        public SelectWorkShfitDialog()
        {
            InitializeComponent();
        }

        public IEnumerable<WorkShift> WorkShifts
        {
            get { return (IEnumerable<WorkShift>)GetValue(WorkShiftsProperty); }
            set { SetValue(WorkShiftsProperty, value); }
        }

        public WorkShift SelectedWorkShift
        {
            get { return (WorkShift)GetValue(SelectedWorkShiftProperty); }
            set { SetValue(SelectedWorkShiftProperty, value); }
        }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Rechecks the selection so OK cannot close the dialog without a shift even if the
            // command is invoked directly.
            if (SelectedWorkShift != null)
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Reports the OK command as unavailable while no shift is chosen, so controls bound to it
        /// stay disabled until a selection exists.
        /// </summary>
        private void DialogOK_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedWorkShift != null;
        }
    }
}
