/*
 * Dialog for editing one event-to-FCR mapping: the constructor fills the level, type, error and
 * field lists and binds the window to the passed ViewEventFcr, so edits go straight into that
 * object. Field rows are added, removed and reordered in its FcrFields collection, and the
 * DuplicateFieldsValidator resource is wired to ValidateField so that each row's field choice is
 * checked against the other rows. OK walks the visual tree for binding errors, then checks the
 * level, type and error selections. OK, Cancel and removing a key field all call
 * Module.Config.CheckAttachedFcrs.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Linq;
using MahApps.Metro.Controls;
using CYNOTOR.CustomControls;
using EventLogGuardModule.GUI.ViewObjects;
using MessageBox = CYNOTOR.CustomControls.MessageBox;

namespace EventLogGuardModule.GUI
{
	/// <summary>
	/// Binding validation rule that hands the value to a delegate set at runtime; with no delegate
	/// attached, every value passes.
	/// </summary>
	public class DuplicateFieldsValidator : ValidationRule
	{
		public ValidateField Validator { get; set; }

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			if (Validator != null)
			{
				return Validator(value);
			}

			return new ValidationResult(true, null);
		}
	}

	/// <summary>
	/// Interaction logic for AddEventFcrWindow.xaml
	/// </summary>
	public partial class AddEventFcrWindow : MetroWindow
	{
		readonly EventLogGuardModule Module;
		readonly ViewSource ViewSource;
		readonly ViewEvent ViewEvent;
		readonly ViewEventFcr ViewEventFcr;
		readonly CollectionViewSource EventLevelsViewSource, FcrTypesViewSource, FcrErrorsViewSource, FcrFieldsViewSource;

		/// <summary>
		/// Static, so the word-wrap choice carries over to later instances of this window for the
		/// life of the process.
		/// </summary>
		static bool DescriptionWordWrap;

		internal AddEventFcrWindow(EventLogGuardModule Module, ViewSource ViewSource, ViewEvent ViewEvent, ViewEventFcr ViewEventFcr, bool ShowCancelButton)
		{
			InitializeComponent();
			((DuplicateFieldsValidator)FindResource("DuplicateFieldsValidator")).Validator = ValidateField;

			this.Module = Module;
			this.ViewSource = ViewSource;
			this.ViewEvent = ViewEvent;
			this.ViewEventFcr = ViewEventFcr;

			EventLevelsViewSource = (CollectionViewSource)FindResource("EventLevelsViewSource");
			EventLevelsViewSource.Source = new List<string>()
			{ 
				"Information",
				"Warning",
				"Error"
			};

			FcrTypesViewSource = (CollectionViewSource)FindResource("FcrTypesViewSource");
			FcrTypesViewSource.Source = new List<string>()
			{ 
				"Undefined",
				"OK",
				"Error",
				"Unattended",
				"Info"
			};

			FcrErrorsViewSource = (CollectionViewSource)FindResource("FcrErrorsViewSource");
			FcrErrorsViewSource.Source = ViewSource.FcrProcess.Errors;

			FcrFieldsViewSource = (CollectionViewSource)FindResource("FcrFieldsViewSource");
			FcrFieldsViewSource.Source = ViewSource.FcrProcess.Fields;

			// The button is removed from the panel rather than hidden, so it takes no space in the
			// layout.
			if (ShowCancelButton == false)
			{
				stPanel.Children.Remove(btCancel);
			}

			DataContext = ViewEventFcr;
			tbDescription_Context_Wrap.IsChecked = DescriptionWordWrap;
			tbDescription.TextWrapping = DescriptionWordWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
		}

		/// <summary>
		/// Selecting the row that owns the focused control matters because ValidateField skips the
		/// selected row when looking for duplicates; otherwise a row would match its own field.
		/// </summary>
		private void ckKeyField_GotFocus(object sender, RoutedEventArgs e)
		{
			lbFields.SelectedItem = ((FrameworkElement)sender).DataContext;
		}

		private void cbField_GotFocus(object sender, RoutedEventArgs e)
		{
			lbFields.SelectedItem = ((FrameworkElement)sender).DataContext;
		}

		private void tbValue_GotFocus(object sender, RoutedEventArgs e)
		{
			lbFields.SelectedItem = ((FrameworkElement)sender).DataContext;
		}

		private void btOk_Click(object sender, RoutedEventArgs e)
		{
			if (IsValid(this) == false)
			{
				MessageBox.Show("Please fix the validation errors", "Error", MessageBoxButtons.Ok, this);
				return;
			}

			if (cbEventLevel.SelectedItem == null)
			{
				MessageBox.Show("Please select an event level", "Error", MessageBoxButtons.Ok, this);
				return;
			}

			// Index 0 is rejected, so the first entry in the type list can't be saved.
			if (cbFcrType.SelectedIndex == 0)
			{
				MessageBox.Show("Please select an FCR type", "Error", MessageBoxButtons.Ok, this);
				return;
			}

			if (cbFcrError.SelectedItem == null)
			{
				MessageBox.Show("Please select an FCR error", "Error", MessageBoxButtons.Ok, this);
				return;
			}

			Module.Config.CheckAttachedFcrs();

			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Depth-first walk of the visual tree that stops at the first element with a validation
		/// error.
		/// </summary>
		public static bool IsValid(DependencyObject parent)
		{
			if (Validation.GetHasError(parent) == true)
			{
				return false;
			}

			for (int i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
			{
				if (IsValid(VisualTreeHelper.GetChild(parent, i)) == false)
				{
					return false;
				}
			}

			return true;
		}
		
		private void btCancel_Click(object sender, RoutedEventArgs e)
		{
			Module.Config.CheckAttachedFcrs();

			DialogResult = false;
			Close();
		}

		private void tbDescription_Context_Wrap_Click(object sender, RoutedEventArgs e)
		{
			DescriptionWordWrap = ((MenuItem)sender).IsChecked;
			tbDescription.TextWrapping = DescriptionWordWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
		}

		private void btAddField_Click(object sender, RoutedEventArgs e)
		{
			// Defaults to the process's first field, or null if the process has none.
			var ViewNewField = new ViewEventFcrField(ViewEventFcr)
			{
				FcrField = ViewSource.FcrProcess.Fields.FirstOrDefault(),
				IsKeyField = false,
				Value = string.Empty
			};

			ViewEventFcr.FcrFields.Add(ViewNewField);
		}

		private void btRemoveField_Click(object sender, RoutedEventArgs e)
		{
			var ViewField = (ViewEventFcrField)lbFields.SelectedItem;

			if (ViewField == null)
			{
				return;
			}

			ViewEventFcr.FcrFields.Remove(ViewField);

			// Only removing a key field triggers the attached-FCR check.
			if (ViewField.IsKeyField)
			{ 
				Module.Config.CheckAttachedFcrs();
			}
		}

		/// <summary>
		/// Compares the chosen field's FieldID with every row except the selected one. Example:
		/// rows hold IDs 3 and 5; while editing the second (selected) row, choosing 3 matches the
		/// first row and fails.
		/// </summary>
		ValidationResult ValidateField(object value)
		{
			var FcrField = (ViewFcrField)value;

			foreach (var Field in ViewEventFcr.FcrFields)
			{
				if (Field != lbFields.SelectedItem)
				{
					if (FcrField.FieldID == Field.FcrField.FieldID)
					{
						return new ValidationResult(false, "Duplicate field configured");
					}
				}
			}

			return new ValidationResult(true, null);
		}

		private void btNext_Click(object sender, RoutedEventArgs e)
		{
			var Index = lbFields.SelectedIndex;

			// Blocks moving the last row down. Example: with 3 rows, index 1 moves to 2, and index
			// 2 stays put.
			if (Index >= 0 && Index < ViewEventFcr.FcrFields.Count - 1)
			{
				ViewEventFcr.FcrFields.Move(Index, Index + 1);
			}
		}
		
		private void btPrevious_Click(object sender, RoutedEventArgs e)
		{
			var Index = lbFields.SelectedIndex;

			if (Index > 0)
			{
				ViewEventFcr.FcrFields.Move(Index, Index - 1);
			}
		}
	}
}
