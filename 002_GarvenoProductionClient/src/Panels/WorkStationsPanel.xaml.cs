/*
 * Command handlers for a panel of production units, most of which take the ProductionUnit passed
 * as the command parameter and either open a popup for it through AppStatus.Default.ShowPopup or
 * change the unit directly. The CanExecute handlers hold the same conditions that the matching
 * Executed handlers check again, so a command that runs without a CanExecute check still does
 * nothing when its condition fails. The refresh command uses the unit's IsBusy flag both to
 * disable itself and to mark work in progress.
 */
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.BusinessComponents;
using Garveno.ProductionClient.Remote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Garveno.ProductionClient.Panels
{
	/// <summary>
	/// Interaction logic for WorkStationsPanel.xaml
	/// </summary>
	public partial class WorkStationsPanel : UserControl
	{
		public WorkStationsPanel()
		{
			InitializeComponent();
		}

		#region Event Handlers
		private void StationTasks_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Ignores the command parameter and uses the whole production line from
			// BusinessContent.
			StationTasksView box = new StationTasksView()
			{ SelectedProductionUnit = BusinessContent.Default.ProductionLine };
			AppStatus.Default.ShowPopup(box);
		}

		private void StationWorkers_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is ProductionUnit productionUnit)
			{
				StationWorkersBox box = new StationWorkersBox()
				{ ProductionUnit = productionUnit };
				AppStatus.Default.ShowPopup(box);
			}
		}

		private void StationMaterials_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only when the parameter is a ProductionUnit that has a current work card.
			e.CanExecute = e.Parameter is ProductionUnit productionUnit
				&& productionUnit.CurrentWorkCard != null;
		}

		private void StationMaterials_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is ProductionUnit productionUnit
				&& productionUnit.CurrentWorkCard != null)
			{
				StationMaterialsView box = new StationMaterialsView()
				{ ProductionUnit = productionUnit };
				AppStatus.Default.ShowPopup(box);
			}
		}

		private void StationTaskFinish_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Finishing is offered only when the current work card has a null or empty
			// ProcessMethod; any nonempty method disables it.
			e.CanExecute = e.Parameter is ProductionUnit productionUnit
				&& productionUnit.CurrentWorkCard != null
				&& String.IsNullOrEmpty(productionUnit.CurrentWorkCard.ProcessMethod);
		}

		private void StationTaskFinish_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is ProductionUnit productionUnit)
			{
				Models.WorkCard workCard = productionUnit.CurrentWorkCard;
				if (workCard != null)
				{
					// Repeats the CanExecute check and reports an error instead of opening a view.
					if (!String.IsNullOrEmpty(workCard.ProcessMethod))
					{
						MessageDialog.Error("Unsupported process method.", null);
						return;
					}

					// The tracking accuracy picks the view: Regular opens per-product completions,
					// ByBatch opens a batch work report, and any other value opens nothing.
					if (workCard.TrackAccuracy == MaterialTrackAccuracy.Regular)
					{
						StationProductCompletionsView box = new StationProductCompletionsView()
						{
							ProductionUnit = productionUnit,
							WorkCard = workCard
						};
						AppStatus.Default.ShowPopup(box);
					}
					else if (workCard.TrackAccuracy == MaterialTrackAccuracy.ByBatch)
					{
						BatchWorkReportBox box = new BatchWorkReportBox()
						{
							ProductionUnit = productionUnit,
							WorkCard = workCard
						};
						AppStatus.Default.ShowPopup(box);
					}
				}
			}
		}

		private void QC_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// QC needs at least one procedure check rule on the unit.
			e.CanExecute = e.Parameter is ProductionUnit productionUnit
				&& productionUnit.ProcedureCheckRules.Any();
		}

		private void QC_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is ProductionUnit productionUnit
				&& productionUnit.ProcedureCheckRules.Any())
			{
				StationQCBox box = new StationQCBox()
				{ ProductionUnit = productionUnit };
				AppStatus.Default.ShowPopup(box);
			}
		}

		private void RefreshStatus_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Disabled while the unit is busy, so a second refresh cannot start before the first
			// ends.
			e.CanExecute = e.Parameter is ProductionUnit productionUnit
				&& !productionUnit.IsBusy;
		}

		private async void RefreshStatus_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is ProductionUnit productionUnit)
			{
				// The finally block clears the flag on success and on failure, so the command
				// becomes enabled again either way.
				productionUnit.IsBusy = true;
				try
				{
					// The three refreshes run in sequence; if one throws, the later ones are
					// skipped and the exception is shown in a dialog.
					await BusinessContent.Default.RefreshCurrentWorksAsync(new int[] { productionUnit.Id });
					await WorkCardHelper.RefreshCompletionsAsync(productionUnit.WorkCards.Select(wc => wc.Id).ToList());
					await BusinessContent.Default.RefreshWorkersAsync(productionUnit.Id);
				}
				catch (Exception ex)
				{
					MessageDialog.Exception(this, ex);
				}
				finally
				{
					productionUnit.IsBusy = false;
				}
			}
		}

		private void ScrapMaterial_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Opens without any unit or command parameter.
			ScrapMaterialsBox box = new ScrapMaterialsBox();
			AppStatus.Default.ShowPopup(box);
		}

		private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if(e.Parameter is ProductionUnit productionUnit)
			{
				// Only the unit's CurrentError is reset.
				productionUnit.CurrentError = null;
			}
		}

		private void KeyMaterials_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if(e.Parameter is ProductionUnit productionUnit)
			{
				// Passes the ids of all the unit's work cards, not only the current one.
				List<int> workCardIds = productionUnit.WorkCards.Select(wc=>wc.Id).ToList();
				KeyMaterialsView box = new KeyMaterialsView()
				{ 
					WorkCardIds = workCardIds
				};
				AppStatus.Default.ShowPopup(box);
			}
		}

		private void KeyMaterialQC_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is ProductionUnit productionUnit)
			{
				// The quality report box receives the whole unit rather than work card ids.
				KeyMaterialQualityReportBox box = new KeyMaterialQualityReportBox
				{
					ProductionUnit = productionUnit
				};
				AppStatus.Default.ShowPopup(box);
			}
		}

		#endregion
	}
}
