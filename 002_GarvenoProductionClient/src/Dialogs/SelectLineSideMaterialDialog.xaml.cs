using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Remote;
using System;
using System.Windows;
using System.Windows.Input;

namespace Garveno.ProductionClient.Dialogs
{
    /// <summary>
    /// Picks one material from the line-side stock of a production unit, optionally narrowed to
    /// small pieces or not and to one stock status.
    /// </summary>
    public partial class SelectLineSideMaterialDialog : Window
    {
        public static readonly DependencyProperty SelectedMaterialProperty = DependencyProperty.Register("SelectedMaterial", typeof(MaterialQuantity), typeof(SelectLineSideMaterialDialog));
        public static readonly DependencyProperty IsWaitingProperty = WaitingBox.IsWaitingProperty.AddOwner(typeof(SelectLineSideMaterialDialog));

        public SelectLineSideMaterialDialog()
        {
            InitializeComponent();
            Loaded += (s, e) => LoadData(0);
        }

        public ProductionUnit ProductionUnit { get; set; }

        /// <summary>Null lists both small pieces and other materials.</summary>
        public bool? IsSmallPiece { get; set; }

        /// <summary>Null lists every stock status.</summary>
        public ProductionMaterialStatus? Status { get; set; }

        public PageCollection<MaterialQuantity> Materials { get; } = new PageCollection<MaterialQuantity>(20);

        public MaterialQuantity SelectedMaterial
        {
            get { return (MaterialQuantity)GetValue(SelectedMaterialProperty); }
            set { SetValue(SelectedMaterialProperty, value); }
        }

        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        private async void LoadData(int pageIndex)
        {
            if (IsWaiting || ProductionUnit == null)
                return;

            try
            {
                IsWaiting = true;
                var page = await ProductionUnitMaterialHelper.GetMaterialSummaryPageAsync(ProductionUnit.Id, null, IsSmallPiece, Status, Materials.PageSize, pageIndex);
                if (page != null)
                {
                    Materials.Assign(page);
                    SelectedMaterial = null;
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                IsWaiting = false;
            }
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is PaginationParameter parameter)
                LoadData(parameter.PageIndex);
        }

        private void DialogOK_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedMaterial != null;
        }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedMaterial != null)
            {
                DialogResult = true;
                Close();
            }
        }

        private void DialogCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
