/*
 * A paging bar that mirrors an IDataPage's position and size through one-way bindings and turns
 * the standard navigation commands into page requests. PageIndex is zero-based and PageNumber
 * one-based, and PageNumber follows PageIndex plus one. Every request goes through TryGoToPage,
 * which checks the range, executes GoToPage on the bar's parent with a PaginationParameter and
 * raises the bubbling GoToPage event. The bar never sets PageIndex itself: the page only moves
 * when the bound data page reports a new index.
 */
using Garveno.Client.Models;
using Garveno.ProductionClient.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Garveno.ProductionClient
{
	public class PageBar : Control
	{
		public static readonly DependencyProperty PageInfoProperty =
			DependencyProperty.Register("PageInfo",
				typeof(IDataPage),
				typeof(PageBar));
		public static readonly DependencyProperty PageNumberProperty =
			DependencyProperty.Register("PageNumber",
				typeof(int),
				typeof(PageBar),
				new PropertyMetadata(1));
		public static readonly DependencyProperty PageIndexProperty =
			DependencyProperty.Register("PageIndex",
				typeof(int),
				typeof(PageBar),
				new PropertyMetadata(0));
		public static readonly DependencyProperty PageSizeProperty =
			DependencyProperty.Register("PageSize",
				typeof(int),
				typeof(PageBar),
				new PropertyMetadata(10));
		/// <summary>
		/// Null when the total is unknown, which disables Next and Last and lifts the upper bound
		/// in TryGoToPage.
		/// </summary>
		public static readonly DependencyProperty PageCountProperty =
			DependencyProperty.Register("PageCount",
				typeof(int?),
				typeof(PageBar));
		public static readonly DependencyProperty NoTotalProperty =
			DependencyProperty.Register("NoTotal",
				typeof(bool),
				typeof(PageBar));
		public static readonly RoutedEvent GoToPageEvent = EventManager.RegisterRoutedEvent("GoToPage", RoutingStrategy.Bubble,
                typeof(PageRoutedEventHandler), typeof(PageBar));
		static PageBar ()
        {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PageBar), new FrameworkPropertyMetadata(typeof(PageBar)));
        }

		public PageBar()
        {
            this.CommandBindings.Add(new CommandBinding(
                NavigationCommands.FirstPage,
                FirstPage_Executed,
                FirstPage_CanExecute)
                );
			this.CommandBindings.Add(new CommandBinding(
				NavigationCommands.PreviousPage,
				PreviousPage_Executed,
				PreviousPage_CanExecute)
				);
			this.CommandBindings.Add(new CommandBinding(
				NavigationCommands.NextPage,
				NextPage_Executed,
				NextPage_CanExecute)
				);
			this.CommandBindings.Add(new CommandBinding(
				NavigationCommands.LastPage,
				LastPage_Executed,
				LastPage_CanExecute)
				);
			this.CommandBindings.Add(new CommandBinding(
				NavigationCommands.GoToPage,
				GoToPage_Executed)
				);
		}

		public event PageRoutedEventHandler GoToPage
		{
			add { this.AddHandler(GoToPageEvent, value); }
			remove { this.RemoveHandler(GoToPageEvent, value); }
		}

		public IDataPage PageInfo
		{
			get { return (IDataPage)GetValue(PageInfoProperty); }
			set { SetValue(PageInfoProperty, value); }
		}
		public int PageNumber
		{
			get { return (int)GetValue(PageNumberProperty); }
			set { SetValue(PageNumberProperty, value); }
		}
		public int PageIndex
		{
			get { return (int)GetValue(PageIndexProperty); }
			set { SetValue(PageIndexProperty, value); }
		}
		public int PageSize
		{
			get { return (int)GetValue(PageSizeProperty); }
			set { SetValue(PageSizeProperty, value); }
		}
		public int? PageCount
        {
			get { return (int?)GetValue(PageCountProperty); }
			set { SetValue(PageCountProperty, value); }
        }
		public bool NoTotal
        {
			get { return (bool)GetValue(NoTotalProperty); }
			set { SetValue(NoTotalProperty, value); }
        }

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// A new data page rebinds the four mirrored properties; setting PageInfo to null
			// clears only those bindings whose source is still the old page, leaving any binding
			// set from elsewhere in place.
			if (e.Property == PageInfoProperty)
			{
				var newInfo = e.NewValue as IDataPage;
				if (newInfo != null)
				{
					this.SetBinding(PageIndexProperty, new Binding("PageIndex") { Source = newInfo, Mode = BindingMode.OneWay });
					this.SetBinding(PageSizeProperty, new Binding("PageSize") { Source = newInfo, Mode = BindingMode.OneWay });
					this.SetBinding(PageCountProperty, new Binding("PageCount") { Source = newInfo, Mode = BindingMode.OneWay });
					this.SetBinding(NoTotalProperty, new Binding("NoTotal") { Source = newInfo, Mode = BindingMode.OneWay });
				}
				else
				{
					var oldInfo = e.OldValue as IDataPage;
					if (oldInfo != null)
					{
						if (BindingOperations.GetBinding(this, PageIndexProperty)?.Source == oldInfo)
							BindingOperations.ClearBinding(this, PageIndexProperty);
						if (BindingOperations.GetBinding(this, PageSizeProperty)?.Source == oldInfo)
							BindingOperations.ClearBinding(this, PageSizeProperty);
						if (BindingOperations.GetBinding(this, PageCountProperty)?.Source == oldInfo)
							BindingOperations.ClearBinding(this, PageCountProperty);
						if (BindingOperations.GetBinding(this, NoTotalProperty)?.Source == oldInfo)
							BindingOperations.ClearBinding(this, NoTotalProperty);
					}
				}
			}
			else if (e.Property == PageNumberProperty)
			{
				// A typed page number becomes a request for that number minus one, clamped at
				// zero, so 0 and 1 both ask for the first page.
				this.TryGoToPage(Math.Max(0, this.PageNumber - 1));
			}
			else if (e.Property == PageIndexProperty)
			{
				// Keeps PageNumber at index plus one; the resulting TryGoToPage calls ask for the
				// current index and return false, so a new index coming from the data page sends
				// no request back.
				this.PageNumber = this.PageIndex + 1;
				this.TryGoToPage(this.PageIndex);
			}
		}

		#region Commands
		private void LastPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// With PageCount 5 the last index is 4, so Last and Next are enabled up to index 3 and
			// disabled at 4 or when the count is unknown.
			e.CanExecute = this.PageCount.HasValue && this.PageIndex < this.PageCount.Value - 1;
		}
		private void LastPage_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.PageCount.HasValue)
			{
				if (this.PageIndex < this.PageCount.Value - 1)
				{
					this.TryGoToPage(this.PageCount.Value - 1);
				}
			}
		}
		private void NextPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.PageCount.HasValue && this.PageIndex < this.PageCount.Value - 1;
		}
		private void NextPage_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.PageCount.HasValue)
			{
				if (this.PageIndex < this.PageCount.Value - 1)
				{
					this.TryGoToPage(this.PageIndex + 1);
				}
			}
		}
		private void PreviousPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.PageIndex > 0;
		}
		private void PreviousPage_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.PageIndex > 0)
			{
				this.TryGoToPage(this.PageIndex - 1);
			}
		}
		
		private void FirstPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.PageIndex > 0;
		}
		private void FirstPage_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.PageIndex > 0)
			{
				this.TryGoToPage(0);
			}
		}

		/// <summary>
		/// Handles GoToPage raised inside the bar: an int parameter is taken as a zero-based index,
		/// while a TextBox source supplies a one-based number, so typing "3" requests index 2;
		/// non-numbers and values below 1 are ignored.
		/// </summary>
		private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is int pageIndex)
			{
				this.TryGoToPage(pageIndex);
				return;
			}
			else if (e.OriginalSource is TextBox txt)
			{
				if (txt.Text != null && Int32.TryParse(txt.Text, out int pageNumber) && pageNumber > 0)
				{
					this.TryGoToPage(pageNumber - 1);
				}
			}
		}

		/// <summary>
		/// Rejects the current index, negatives and, when the count is known, indexes past the end.
		/// The command goes to the logical parent, so routing starts above the bar and does not
		/// reach the bar's own GoToPage binding. The event is raised and true returned whether or
		/// not the parent's command could execute; without an IInputElement parent nothing is sent
		/// and the result is false.
		/// </summary>
		public bool TryGoToPage(int pageIndex)
		{
			if (pageIndex == this.PageIndex || pageIndex < 0)
				return false;

			if (this.PageCount.HasValue && pageIndex >= this.PageCount.Value)
				return false;

			var parent = this.Parent as IInputElement;
			if (parent != null)
			{
				var pageParam = new PaginationParameter(this.PageInfo, pageIndex);
				if (NavigationCommands.GoToPage.CanExecute(pageParam, parent))
				{
					NavigationCommands.GoToPage.Execute(pageParam, parent);
				}
				var args = new PageRoutedEventArgs(this.PageInfo, pageIndex, GoToPageEvent, this);
				this.RaiseEvent(args);
				return true;
			}
			return false;
		}

        #endregion

        #region Event Handling

        public delegate void PageRoutedEventHandler(object sender, PageRoutedEventArgs e);
        /// <summary>
        /// Carries the PageInfo the request refers to and the requested zero-based index, not the
        /// current one.
        /// </summary>
        public class PageRoutedEventArgs : RoutedEventArgs
        {
			public PageRoutedEventArgs(object dataSource, int pageIndex, RoutedEvent routedEvent, object source) : base(routedEvent, source)
			{
				this.DataSource = dataSource;
				this.PageIndex = pageIndex;
			}
			public object DataSource { get; }
			public int PageIndex { get; }
		}

        #endregion
    }
}
