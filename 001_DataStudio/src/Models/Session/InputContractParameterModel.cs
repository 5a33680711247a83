/*
 * Adapts one contract parameter to an editable control. The constructor classifies it as boolean,
 * list, text or option list and seeds the matching backing field from the stored value, without
 * setting IsChanges. Afterwards each editing setter converts input to the parameter's declared
 * type through ObjectHelper.ConvertToValidType, writes the result to ContractParameterDao.Value
 * and sets IsChanges on the session model; a null conversion result means the input is rejected.
 * InputContractValue is a display string set only by the constructor.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataStudio.Models.Session
{
    public class InputContractParameterModel : ObservableContent
    {
        public InputContractParameterModel(ContractParameterDao inputContract)
        {
            ContractParameterDao = inputContract;
            // Must be set before the value block below, because IsBoolean, IsList and IsText all
            // read it.
            InputContractType = ObjectHelper.GetInputContractType(inputContract.Type);
            InputContractName = inputContract.Name ?? "";
            InputContractDisplayName = inputContract.DisplayName ?? inputContract.Name ?? "";
            InputContractDescription = inputContract.Description;

            var deisplayNameSuffix = string.IsNullOrEmpty(inputContract.Description) ? string.Empty : $" ({inputContract.Description})";
            // Example: display name "Rate" with description "Hz" gives "Rate (Hz):"; with no
            // description it gives "Rate:".
            InputContractControlText = $"{InputContractDisplayName}{deisplayNameSuffix}:";

            var value = inputContract.Value;
            if (value != null)
            {
                // Backing fields are assigned directly here, so loading neither sets IsChanges nor
                // writes back to the DAO.
                if (IsBoolean)
                {
                    // An empty value is read as false; anything else goes to Convert.ToBoolean,
                    // which throws on text other than true or false.
                    isInputContractChecked = Convert.ToBoolean(String.IsNullOrEmpty(value.ToString()) ? "false" : value);
                    InputContractValue = String.IsNullOrEmpty(value.ToString()) ? "false" : value.ToString();
                }
                else if (IsText)
                {
                    // HasOptions is still false at this point because options are added further
                    // down, so a non-boolean, non-list parameter that has options also takes this
                    // branch.
                    inputContractValueText = ObjectHelper.ConvertToValidType(InputContractName, inputContract.Type, value);
                    InputContractValue = value.ToString();
                }
                else if (IsList)
                {
                    // A value that is not an IEnumerable<object> gives an empty list, and
                    // InputContractValue then becomes an empty string.
                    var values = value as IEnumerable<object> ?? new List<object>();
                    foreach (var v in values)
                    {
                        // Items are added through the getter, so the list setter's element
                        // conversion and change flag are skipped during loading.
                        InputContractValueList.Add(v.ToString());
                    }
                    InputContractValue = string.Join(", ", values);
                    OnPropertyChanged("InputContractValueList");
                }
            }

            if (!IsBoolean && inputContract.Options != null && inputContract.Options.Count > 0)
            {
                foreach (var option in inputContract.Options)
                {
                    InputContractValueOptions.Add(option.Name);
                }
                // Options are ignored for booleans. The first selection is the stored value's
                // display string, or null when there was no stored value.
                selectedInputContractValueOption = InputContractValue;
            }
        }

        public List<string> InputContractValueOptions { get; set; } = new List<string>();
        public ContractParameterDao ContractParameterDao { get; set; }
        public Enumerations.InputContractType InputContractType { get; set; }
        
        public string InputContractName { get; set; }
        public string InputContractDisplayName { get; set; }
        public string InputContractControlText { get; set; }
        public string InputContractDescription { get; set; }
        public string InputContractValue { get; set; }
        public bool HasOptions => InputContractValueOptions.Count > 0 && !IsBoolean;

        private string selectedInputContractValueOption;
        public string SelectedInputContractValueOption
        {
            get => selectedInputContractValueOption;
            set
            {
                // Choosing the option already selected returns without converting or setting
                // IsChanges; a null current selection always proceeds.
                if (selectedInputContractValueOption != null && selectedInputContractValueOption.Equals(value))
                {
                    return;
                }

                // The field is updated before conversion, so a rejected value changes the
                // selection but leaves the DAO value and inputContractValueText as they were, and
                // raises no notification.
                selectedInputContractValueOption = value;

                var parsedValue = ObjectHelper.ConvertToValidType(InputContractDisplayName, ContractParameterDao.Type, value);
                if (parsedValue == null)
                {
                    LogManager.ErrorToast($"Invalid value: '{value}'. Expected: '{ContractParameterDao.Type}'");
                    return;
                }
                inputContractValueText = parsedValue;
                SessionSupport.Model.IsChanges = true;
                ContractParameterDao.Value = parsedValue;
                OnPropertyChanged("SelectedInputContractValueOption");
            }
        }

        public bool IsBoolean => InputContractType == Enumerations.InputContractType.Boolean;
        public bool IsList => InputContractType == Enumerations.InputContractType.List;
        public bool IsText => !IsBoolean && !IsList && !HasOptions;

        private bool isInputContractChecked;
        public bool IsInputContractChecked
        {
            get { return isInputContractChecked; }
            set
            {
                isInputContractChecked = value;
                SessionSupport.Model.IsChanges = true;
                ContractParameterDao.Value = isInputContractChecked;
                OnPropertyChanged("IsInputContractChecked");
            }
        }

        private object inputContractValueText = null;
        public object InputContractValueText
        {
            get { return inputContractValueText; }
            set
            {
                // An equal value returns early, so re-binding the same text does not set
                // IsChanges.
                if (inputContractValueText != null && inputContractValueText.Equals(value))
                {
                    return;
                }

                var parsedValue = ObjectHelper.ConvertToValidType(InputContractDisplayName, ContractParameterDao.Type, value);
                // On rejection the old value is kept and the toast names the expected type.
                if (parsedValue == null)
                {
                    LogManager.ErrorToast($"Invalid value: '{value}'. Expected: '{ContractParameterDao.Type}'");
                    return;
                }

                inputContractValueText = parsedValue;
                SessionSupport.Model.IsChanges = true;
                ContractParameterDao.Value = parsedValue;
                OnPropertyChanged("InputContractValueText");
            }
        }

        private List<string> inputContractValueList = new List<string>();
        public List<string> InputContractValueList
        {
            get { return inputContractValueList; }
            set
            {
                // Every element is converted with the DAO's ElementType first. If any one fails,
                // the setter returns with neither the list nor the DAO changed and without a
                // toast.
                var values = value;
                var parsedValues = new List<object>();
                foreach (var v in values)
                {
                    var parsedValue = ObjectHelper.ConvertToValidType(InputContractName, ContractParameterDao.ElementType, v);
                    if (parsedValue == null)
                    {
                        return;
                    }

                    parsedValues.Add(parsedValue);
                }
                SessionSupport.Model.IsChanges = true;
                // The DAO receives the converted objects, while the backing field keeps the
                // original strings.
                ContractParameterDao.Value = parsedValues;

                inputContractValueList = value;
                OnPropertyChanged("InputContractValueList");
                // HasInputContractListValues depends on the list, so it is notified as well.
                OnPropertyChanged("HasInputContractListValues");
            }
        }
        public bool HasInputContractListValues => InputContractValueList.Count > 0;
    }
}
