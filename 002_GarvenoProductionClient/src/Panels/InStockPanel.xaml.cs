/*
 * Shows the boxes on the current production line that are still waiting to be put in stock, and
 * lets the user tick them, print their tags and stock the ticked ones in. Loading the panel, the
 * Refresh command and a successful submit all go through RefreshData. RefreshData replaces the
 * list, keeps earlier ticks by box id and hooks each box's PropertyChanged so that SelectedCount
 * follows tick changes. IsWaiting guards reloads and IsSubmitting guards submits, so a second
 * request of the same kind is dropped while one is running. Printing a single box takes two steps:
 * a box parameter stores printingBox and shows the options, then a string parameter picks which
 * tag to print for that box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.BusinessComponents;

namespace Garveno.ProductionClient.Panels
{
    /// <summary>
    /// 待入库面板
    /// </summary>
    public partial class InStockPanel : UserControl
    {

        /// <summary>
        /// 等待状态依赖属性
        /// </summary>
        public static readonly DependencyProperty IsWaitingProperty =
            WaitingBox.IsWaitingProperty.AddOwner(typeof(InStockPanel));

        /// <summary>
        /// 提交等待状态依赖属性
        /// </summary>
        public static readonly DependencyProperty IsSubmittingProperty =
            DependencyProperty.Register("IsSubmitting", typeof(bool), typeof(InStockPanel));

        /// <summary>
        /// 选择标记数量依赖属性
        /// </summary>
        public static readonly DependencyProperty SelectedCountProperty =
            DependencyProperty.Register("SelectedCount", typeof(int), typeof(InStockPanel));

        /// <summary>
        /// 显示打印选项依赖属性
        /// </summary>
        public static readonly DependencyProperty ShowPrintOptionsProperty =
            DependencyProperty.Register("ShowPrintOptions", typeof(bool), typeof(InStockPanel));

        // properties =========================

        /// <summary>
        /// 等待状态字段：表示现在正在进行一个异步的操作
        /// </summary>
        public bool IsWaiting
        {
            get { return (bool)GetValue(IsWaitingProperty); }
            set { SetValue(IsWaitingProperty, value); }
        }

        /// <summary>
        /// 提交等待状态字段：表示现在正在进行一个异步的提交操作
        /// </summary>
        public bool IsSubmitting
        {
            get { return (bool)GetValue(IsSubmittingProperty); }
            set { SetValue(IsSubmittingProperty, value); }
        }

        /// <summary>
        /// 待入库的盒子列表
        /// </summary>
        public ObservableCollection<MaterialBox> MaterialBoxes { get; private set; }
            = new ObservableCollection<MaterialBox>();

        /// <summary>
        /// 选择标记数量属性
        /// </summary>
        public int SelectedCount
        {
            get { return (int)GetValue(SelectedCountProperty); }
            set { SetValue(SelectedCountProperty, value); }
        }

        /// <summary>
        /// 显示打印选项属性
        /// </summary>
        public bool ShowPrintOptions
        {
            get { return (bool)GetValue(ShowPrintOptionsProperty); }
            set { SetValue(ShowPrintOptionsProperty, value); }
        }

        /// <summary>
        /// 默认的产品待入库面板
        /// </summary>
        public InStockPanel()
        {
            InitializeComponent();

            // Data is loaded on Loaded rather than in the constructor, so the panel reloads each
            // time it is loaded into the visual tree. RefreshData's IsWaiting check drops a load
            // that starts while another is still running.
            Loaded += InStockPanel_Loaded;
        }

        // main methods =========================

        /// <summary>
        /// 加载面板时加载盒子数据
        /// </summary>
        private void InStockPanel_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshData();
        }

        #region Refresh, Submit commands

        // code for commands: Refresh, Submit

        /// <summary>
        /// 执行刷新命令：从服务器重新加载待入库盒子
        /// </summary>
        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RefreshData();
        }

        /// <summary>
        /// 提交检查不等待状态
        /// </summary>
        private void Submit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disables the command while a submit is in flight; SubmitInStock also returns early
            // when IsSubmitting is set.
            e.CanExecute = !IsSubmitting;
        }

        /// <summary>
        /// 执行提交命令：将选择的盒子入库
        /// </summary>
        private void Submit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // ToList takes a snapshot of the ticked boxes at command time, so the deferred query
            // is not re-run against MaterialBoxes after the confirmation.
            var selectedBoxes = MaterialBoxes.Where(mb => mb.IsSelected).ToList();

            if (selectedBoxes.Any())
            {
                MessageDialog.ConfirmToDo("Are you sure you want to put the selected box in stock?", () =>
                {
                    SubmitInStock(selectedBoxes);
                });
            }
            else
            {
                MessageDialog.Error("Please select the box to be stored.");
            }
        }

        // private methods ===============================

        /// <summary>
        /// 从服务器重新加载待入库盒子
        /// </summary>
        private async void RefreshData()
        {
            // cannot reload while waiting server respond for previous request
            if (IsWaiting)
            {
                // A refresh requested while another is running is dropped rather than queued.
                return;
            }

            try
            {
                IsWaiting = true;

                // IsWaiting stays true across the await and is only cleared in the finally block.
                var boxes = await Remote.ProductionUnitHelper.GetUnstockedOutputBoxesAsync(
                    BusinessContent.Default.ProductionLine.Id);
                // A null result leaves the current list and the selection count untouched.
                if (boxes != null)
                {
                    // store seletced material box ids temporarily
                    var selections = MaterialBoxes.Where(mb => mb.IsSelected)
                        .Select(mb => mb.Id).ToList();

                    // The ticked ids were read before clearing, and a box that comes back with the
                    // same Id is ticked again. For example, old ticks {3, 7} with new boxes {3, 5}
                    // leave only box 3 ticked.
                    MaterialBoxes.Clear();
                    foreach (var item in boxes)
                    {
                        // IsSelected is set before the handler is attached, so restoring ticks
                        // triggers no recount per item; the count is computed once after the loop.
                        item.IsSelected = selections.Contains(item.Id);
                        item.PropertyChanged += Box_PropertyChanged;
                        MaterialBoxes.Add(item);
                    }

                    RefreshSelectionSummary();
                }
            }
            catch (Exception ex)
            {
                // On failure the list keeps its previous contents.
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Cleared in finally so that a failed load does not block later refreshes.
                IsWaiting = false;
            }
        }

        /// <summary>
        /// 捕获盒子属性变更
        /// </summary>
        private void Box_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every IsSelected notification recounts the whole list, so SelectAll over n boxes can
            // recount up to n times.
            if (sender is MaterialBox && e.PropertyName == "IsSelected")
            {
                RefreshSelectionSummary();
            }
        }

        /// <summary>
        /// 刷新选择的盒子数量
        /// </summary>
        private void RefreshSelectionSummary()
        {
            // The count is taken by scanning all boxes rather than by tracking changes, so it
            // stays correct after the list is cleared and refilled.
            SelectedCount = MaterialBoxes.Count(bx => bx.IsSelected);
        }

        /// <summary>
        /// 将选择的盒子入库
        /// </summary>
        /// <param name="boxes">选择的盒子列表</param>
        private async void SubmitInStock(List<MaterialBox> boxes)
        {
            // An empty list, or a submit that is already running, ends here without a server call.
            if (!boxes.Any() || IsSubmitting)
            {
                return;
            }

            try
            {
                IsSubmitting = true;
                // Only the ids are sent, and the box objects are not changed here; the list is
                // updated by the reload after a successful submit.
                var boxIds = boxes.Select(bx => bx.Id).ToList();
                var stockIn = await Remote.ProductionHelper.ProductInStockAsync(
                    BusinessContent.Default.ProductionLine.Id, boxIds);

                // A null result prints nothing, refreshes nothing and shows no message.
                if (stockIn != null)
                {
                    // Prints the stock-in document by its returned number, then reloads so the
                    // list shows what the server now reports as unstocked.
                    PrintHelper.Default.Print("ProductStockIn", stockIn.Number);
                    // RefreshData is async void and is not awaited, so the toast below is added
                    // without waiting for the reload to finish.
                    RefreshData();
                    // 创建入库单成功
                    MessageHost.Default.AddMessage(MessageLevel.Information,
                        "The stock in has been created.", stockIn.Number, MessageBehaviour.Toast);
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Exception(this, ex);
            }
            finally
            {
                // Cleared in finally so that a failed submit does not leave Submit_CanExecute
                // refusing.
                IsSubmitting = false;
            }
        }

        /// <summary>
        /// 全选
        /// </summary>
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The selection count updates through Box_PropertyChanged rather than here.
            foreach (var bx in MaterialBoxes)
            {
                bx.IsSelected = true;
            }
        }

        /// <summary>
        /// 反选
        /// </summary>
        private void InverseSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var bx in MaterialBoxes)
            {
                // Flips each tick; for example, ticks on boxes 1 and 3 out of 1 to 4 become ticks
                // on 2 and 4.
                bx.IsSelected = !bx.IsSelected;
            }
        }

        /// <summary>
        /// 打印内容
        /// </summary>
        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            #region Load options

            // The parameter type picks the branch. A MaterialBox opens the options for that box, a
            // string names the tag type for the box stored earlier, and anything else, null
            // included, prints box tags for all ticked boxes.
            if (e.Parameter is MaterialBox)
            {
                // Kept in a field so that a later string-parameter call knows which box to print;
                // it stays set until another box replaces it.
                printingBox = e.Parameter as MaterialBox;
                ShowPrintOptions = true;
            }
            #endregion

            #region Print options

            else if (e.Parameter is string)
            {
                var contentType = e.Parameter as string;
                // Names are matched case-insensitively, and an unrecognised string does nothing.
                if (contentType.Equals("BoxTags", StringComparison.OrdinalIgnoreCase))
                {
                    // Without an earlier box parameter, printingBox is null and the request is
                    // ignored.
                    if (printingBox != null)
                    {
                        PrintHelper.Default.Print("BoxTag",
                            printingBox.Code, printingBox.Id);
                    }
                }

                else if (contentType.Equals("QcTags", StringComparison.OrdinalIgnoreCase))
                {
                    if (printingBox != null)
                    {
                        // The QC tag is requested through a query string that carries the box id
                        // and the exportpdf flag.
                        PrintHelper.Default.PrintQuery("QCTag", printingBox.Code,
                            string.Format("boxIds={0}&exportpdf=true", printingBox.Id));
                    }
                }
            }
            #endregion

            #region Multiple

            else
            {
                // multiple
                var boxIds = MaterialBoxes.Where(bx => bx.IsSelected).Select(bx => bx.Id).ToList();
                // With nothing ticked, nothing happens and, unlike Submit, no error is shown.
                if (boxIds.Any())
                {
                    // Codes and ids come from two passes over the same collection in the same
                    // order, so they line up box by box.
                    var boxCodes = MaterialBoxes.Where(bx => bx.IsSelected).Select<MaterialBox, string>(bx => bx.Code).JoinArray();
                    MessageDialog.ConfirmToDo("Are you sure you want to print the selected box?", () =>
                    {
                        PrintHelper.Default.Print("BoxTag", boxCodes, boxIds);
                    });
                }

            }
            #endregion
        }

        /// <summary>
        /// 显示明细
        /// </summary>
        private void ShowDetails_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var box = e.Parameter as MaterialBox;
            // A parameter that is not a MaterialBox is ignored.
            if (box != null)
            {
                var popup = new ProductsInBoxView() { Box = box };
                AppStatus.Default.ShowPopup(popup);
            }
        }

        private MaterialBox printingBox;

        #endregion
    }
}
