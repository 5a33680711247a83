/*
 * Adds one value to a parameter model's InputContractValueList. The Done handler disables the
 * button and shows a wait cursor. It then checks the trimmed text in order: it must not be empty,
 * must not contain a disallowed character, and must not already be in the list. A valid value is
 * added by assigning an extended copy of the list, and the window closes. The finally block
 * restores the button and the cursor on every path, including the early returns that keep the
 * window open.
 */
using DataStudio.Common.Utilities;
using DataStudio.Models.Session;
using DataStudio.Support;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace DataStudio.Views.Session
{
    public partial class AddInputContractValueListWindow : ChildWindowBase
    {
        private InputContractParameterModel model;
        /// <summary>
        /// IsMatch succeeds if any one of these symbols appears anywhere in the text: "a+b" is
        /// rejected, while "a-b" and "a_b" pass.
        /// </summary>
        private Regex InvalidValueRegex = new Regex(@"[!#$%&*+=]+");
        
        public AddInputContractValueListWindow(InputContractParameterModel model)
        {
            InitializeComponent();
            this.model = model;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonDone_click(object sender, RoutedEventArgs e)
        {
            // The button and the cursor are changed before validation and put back in the finally
            // block, whichever branch returns.
            ButtonDone.IsEnabled = false;
            Cursor = Cursors.Wait;

            try {
                var input = TextBoxInputContractValue.Text.Trim();
                if (string.IsNullOrEmpty(input))
                {
                    LogManager.ErrorToast("Enter a value to continue");
                    return;
                }

                // Check if input has any invalid characters
                if (InvalidValueRegex.IsMatch(input))
                {
                    // Show error in toast format
                    LogManager.ErrorToast(input + " contains invalid characters");
                    return;
                }

                // Now check if value has already been added in the list
                List<string> inputContractValueList = model.InputContractValueList.ToList();
                // The duplicate check uses the default string comparison, which is case-sensitive,
                // so "Abc" and "abc" can both be added.
                if (inputContractValueList.Contains(input))
                {
                    // Show error in toast format
                    LogManager.ErrorToast(input + " has already been added");
                    return;
                }
            
                // Add value
                inputContractValueList.Add(input);
                // A new list is assigned through the property instead of adding to the existing
                // collection, so the change goes through InputContractValueList's setter.
                model.InputContractValueList = inputContractValueList;

                // Close window
                this.Close();
            }
            finally
            {
                // Also runs after Close on success, so the button state is reset even though the
                // window is gone.
                ButtonDone.IsEnabled = true;
                Cursor = null;
            }
        }
    }

}
