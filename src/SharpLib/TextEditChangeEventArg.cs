/*
 * Routed event arguments that carry a text string along with the routed event.
 */
using System;
using System.Windows;

namespace SharpLib
{
	public class TextEditChangeEventArg : RoutedEventArgs
	{
		public String Text { get; set; }
		
		public TextEditChangeEventArg(RoutedEvent id, String text) : base(id)
		{
			this.Text = text;
		}
	}
}
