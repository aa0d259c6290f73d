/*
 * Shows a band for the messages currently active in the shared message host, exposing the last one
 * and how many there are. The band listens for changes to the host's active message collection.
 * Depending on AutoOpen and AutoClose, it shows itself when messages arrive and collapses when
 * none are left. The Close command hides it by hand, but only while CanClose is true.
 */
using Garveno.Client;
using Garveno.ProductionClient.Models;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Garveno.ProductionClient
{
	public class MessageBand : Control
	{
		public static readonly DependencyProperty LastMessageProperty =
			DependencyProperty.Register("LastMessage",
				typeof(Message),
				typeof(MessageBand));
		public static readonly DependencyProperty CountProperty =
			DependencyProperty.Register(nameof(Count),
				typeof(int),
				typeof(MessageBand));
		public static readonly DependencyProperty CanCloseProperty =
			DependencyProperty.Register("CanClose",
				typeof(bool),
				typeof(MessageBand),
				new PropertyMetadata(true));
		public static readonly DependencyProperty AutoCloseProperty =
			DependencyProperty.Register("AutoClose",
				typeof(bool),
				typeof(MessageBand),
				new PropertyMetadata(true));
		public static readonly DependencyProperty AutoOpenProperty =
			DependencyProperty.Register("AutoOpen",
				typeof(bool),
				typeof(MessageBand),
				new PropertyMetadata(true));
		public static readonly DependencyProperty MessageBehaviourProperty =
			DependencyProperty.Register("MessageBehaviour",
				typeof(MessageBehaviour),
				typeof(MessageBand));

		static MessageBand ()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageBand), new FrameworkPropertyMetadata(typeof(MessageBand)));
		}

		public MessageBand()
		{
			// The handler is attached weakly, so the shared message host does not keep a closed
			// band alive.
			CollectionChangedEventManager.AddHandler(MessageHost.Default.ActiveMessages, ActiveMessages_CollectionChanged);
			this.CommandBindings.Add(new CommandBinding(
					ApplicationCommands.Close,
					Close_Executed,
					Close_CanExecute)
				);

			// Runs the handler once with no event data, so LastMessage, Count and visibility
			// reflect messages that were already active before this band was created; the handler
			// never reads its arguments.
			this.ActiveMessages_CollectionChanged(this, null);
		}
		public Message LastMessage
		{
			get { return (Message)GetValue(LastMessageProperty); }
			set { SetValue(LastMessageProperty, value); }
		}
		public MessageBehaviour MessageBehaviour
        {
			get { return (MessageBehaviour)GetValue(MessageBehaviourProperty); }
			set { SetValue(MessageBehaviourProperty, value); }
        }
		public bool CanClose
		{
			get { return (bool)GetValue(CanCloseProperty); }
			set { SetValue(CanCloseProperty, value); }
		}
		public int Count
		{
			get { return (int)GetValue(CountProperty); }
			set { SetValue(CountProperty, value); }
		}
		public bool AutoClose
        {
			get { return (bool)GetValue(AutoCloseProperty); }
			set { SetValue(AutoCloseProperty, value); }
		}
		public bool AutoOpen
        {
			get { return (bool)GetValue(AutoOpenProperty); }
			set { SetValue(AutoOpenProperty, value); }
		}

		/// <summary>
		/// Walks the whole list instead of using the event data, so LastMessage is the final item
		/// enumerated and Count the number of items; an empty list gives null and 0.
		/// </summary>
		private void ActiveMessages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			Message message = null;
			int count = 0;
			foreach (Message msg in MessageHost.Default.GetActiveMessages())
            {
				message = msg;
				count += 1;
            }
			this.LastMessage = message;
			this.Count = count;
			// Visibility changes only in these two cases: with AutoOpen off and three messages, or
			// AutoClose off and none, the band keeps whatever visibility it had.
			if (AutoOpen && Count > 0)
				this.Visibility = Visibility.Visible;
			else if (AutoClose && Count == 0)
				this.Visibility = Visibility.Collapsed;
		}
		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.CanClose == true)
			{
				this.Visibility = Visibility.Collapsed;
			}
		}
		/// <summary>
		/// Disables Close while CanClose is false; Close_Executed checks the same flag, so the band
		/// stays visible even if the command is executed anyway.
		/// </summary>
		private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = this.CanClose;
		}
	}
}
