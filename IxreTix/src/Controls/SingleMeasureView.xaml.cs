/*
 * Shows a titled measurement whose value and norm arrive as strings, plus a colour for the value,
 * all through bindable properties. Each time the binding context changes, the view swaps in a
 * fresh tap handler and recomputes the value as a whole percentage of the norm. Tapping briefly
 * shows that percentage in place of the value, then cross-fades back.
 */
using System;
using System.Threading.Tasks;
using IxreTix.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Task=System.Threading.Tasks.Task;

namespace IxreTix.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SingleMeasureView : ContentView
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SingleMeasureView));
		public static readonly BindableProperty NormProperty = BindableProperty.Create(nameof(Norm), typeof(string), typeof(SingleMeasureView));
		public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(SingleMeasureView));
		/// <summary>
		/// Only ValueColor has a default (white); the string properties start as null.
		/// </summary>
		public static readonly BindableProperty ValueColorProperty = BindableProperty.Create(nameof(ValueColor), typeof(Color), typeof(SingleMeasureView), Color.White);

		public string Title
		{
			get => (string) GetValue(TitleProperty);
			set
			{
				// An unchanged value returns early, so neither the store nor the extra change
				// notification happens.
				if (Title == value)
					return;

				SetValue(TitleProperty, value);
				OnPropertyChanged(nameof(Title));
			}
		}

		public string Norm
		{
			get => (string) GetValue(NormProperty);
			set
			{
				if (Norm == value)
					return;

				SetValue(NormProperty, value);
				OnPropertyChanged(nameof(Norm));
			}
		}

		public string Value
		{
			get => (string) GetValue(ValueProperty);
			set
			{
				if (Value == value)
					return;

				SetValue(ValueProperty, value);
				OnPropertyChanged(nameof(Value));
			}
		}

		public Color ValueColor
		{
			get => (Color) GetValue(ValueColorProperty);
			set
			{
				if (ValueColor == value)
					return;

				SetValue(ValueColorProperty, value);
				OnPropertyChanged(nameof(ValueColor));
			}
		}


		public SingleMeasureView()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// Clearing first keeps repeated context changes from stacking several tap recognizers.
			GestureRecognizers.Clear();

			if (BindingContext != null)
			{
				GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new SafeDelegateCommand(async () =>
					{
						// Taps are ignored while the percentage is showing, or when no percentage
						// could be computed.
						if (percentView.IsVisible || string.IsNullOrEmpty(percentLabel.Text)) return;

						percentView.Opacity = 1;
						percentView.IsVisible = true;
						valueView.Opacity = 0;

						// The percentage stays up for 3.5 s, then both views cross-fade over 500
						// ms together.
						await Task.Delay(3500);

						await Task.WhenAll(valueView.FadeTo(1, 500), percentView.FadeTo(0, 500));
						// Hiding it only after the fade lets the next tap pass the guard again.
						percentView.IsVisible = false;
					})
				});
			}

			// For example, Value "45" and Norm "60" give 45 / 60 * 100 = 75, shown as "75%"; if
			// either fails to parse, the label keeps its previous text.
			if (double.TryParse(Value, out var current) && double.TryParse(Norm, out var norm))
			{
				percentLabel.Text = $"{(int) Math.Round(current / norm * 100)}%";
			}
		}
	}
}
