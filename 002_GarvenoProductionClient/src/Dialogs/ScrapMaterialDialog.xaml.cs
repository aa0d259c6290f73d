/*
 * Records scrapped material from one box. The caller supplies MaterialBox, and the operator picks
 * a scrap type, a subtype and a quantity. On initialization the first configured scrap type is
 * selected. Each change of type then selects that type's first subtype, so the pair stays
 * consistent. OK checks type, subtype and quantity in order and stops at the first failure with an
 * error, leaving the dialog open. On success it builds a new MaterialScrapItem for the caller to
 * read after a true DialogResult.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garveno.Client;
using Garveno.ProductionClient.Models;

namespace Garveno.ProductionClient.Dialogs
{
    /// <summary>
    /// ScrapMaterialDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ScrapMaterialDialog : Window
    {
        #region Dependency Properties

        public static readonly DependencyProperty MaterialBoxProperty = DependencyProperty.Register(
            nameof(MaterialBox),
            typeof(MaterialBox),
            typeof(ScrapMaterialDialog));

        public static readonly DependencyProperty SelectedScrapTypeProperty = DependencyProperty.Register(
            nameof(SelectedScrapType),
            typeof(MaterialScrapType),
            typeof(ScrapMaterialDialog));

        public static readonly DependencyProperty SelectedScrapSubtypeProperty = DependencyProperty.Register(
            nameof(SelectedScrapSubtype),
            typeof(MaterialScrapSubtype),
            typeof(ScrapMaterialDialog));

        public static readonly DependencyProperty QuantityProperty = DependencyProperty.Register(
            nameof(Quantity),
            typeof(double),
            typeof(ScrapMaterialDialog));

        #endregion Dependency Properties

        public ScrapMaterialDialog()
        {
            InitializeComponent();
        }

        public MaterialBox MaterialBox
        {
            get { return (MaterialBox)GetValue(MaterialBoxProperty); }
            set { SetValue(MaterialBoxProperty, value); }
        }

        public MaterialScrapType SelectedScrapType
        {
            get { return (MaterialScrapType)GetValue(SelectedScrapTypeProperty); }
            set { SetValue(SelectedScrapTypeProperty, value); }
        }

        public MaterialScrapSubtype SelectedScrapSubtype
        {
            get { return (MaterialScrapSubtype)GetValue(SelectedScrapSubtypeProperty); }
            set { SetValue(SelectedScrapSubtypeProperty, value); }
        }

        public double Quantity
        {
            get { return (double)GetValue(QuantityProperty); }
            set { SetValue(QuantityProperty, value); }
        }

        /// <summary>
        /// Null until OK succeeds; it holds a value only after the dialog closed with DialogResult
        /// true.
        /// </summary>
        public MaterialScrapItem MaterialScrapItem { get; private set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Null when no scrap types are configured; the assignment fires OnPropertyChanged,
            // which then picks the first subtype.
            SelectedScrapType = BusinessContent.Default.MaterialScrapTypes.FirstOrDefault();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SelectedScrapTypeProperty)
            {
                // Every change of type replaces any earlier subtype choice; a null type, or a type
                // without subtypes, leaves the subtype null, which OK then rejects.
                SelectedScrapSubtype = SelectedScrapType?.Subtypes?.FirstOrDefault();
            }
        }

        private void DialogCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void DialogOK_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var scrapType = SelectedScrapType;
            if (scrapType == null)
            {
                MessageDialog.Error(this, "Please select the scrap type.");
                return;
            }
            var scrapSubtype = SelectedScrapSubtype;
            if (scrapSubtype == null)
            {
                MessageDialog.Error(this, "Please select the scrap subtype.");
                return;
            }
            // Quantity must be above zero and not above the box's quantity; for a box holding 20,
            // 0 and 25 are rejected and 5 is accepted, and MaterialBox must be set before OK
            // because it is read here.
            if (Quantity <= 0)
            {
                MessageDialog.Error(this, "The quantity must be greater than 0.");
                return;
            }
            if (Quantity > MaterialBox.Quantity)
            {
                MessageDialog.Error(this, "The scrapped quantity cannot exceed the total number of materials in the box.");
                return;
            }
            // Copies ids, codes and names from the type, subtype and box into a new object, so
            // later changes to the selections do not alter the recorded item.
            MaterialScrapItem = new MaterialScrapItem()
            {
                TypeId = scrapType.Id,
                TypeCode = scrapType.Code,
                TypeName = scrapType.Name,
                SubtypeId = scrapSubtype.Id,
                SubtypeCode = scrapSubtype.Code,
                SubtypeName = scrapSubtype.Name,
                MaterialBoxId = MaterialBox.Id,
                MaterialBoxCode = MaterialBox.Code,
                MaterialId = MaterialBox.MaterialId,
                MaterialCode = MaterialBox.MaterialCode,
                MaterialName = MaterialBox.MaterialName,
                Specification = MaterialBox.MaterialSpecification,
                Quantity = Quantity
            };
            DialogResult = true;
            Close();
        }

        private void CalculatorSubtract_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Minus clamps at zero, while plus has no upper clamp; the box limit is checked only
            // when OK is pressed.
            Quantity = Math.Max(0, Quantity - 1);
        }

        private void CalculatorAddition_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Quantity += 1;
        }
    }
}
