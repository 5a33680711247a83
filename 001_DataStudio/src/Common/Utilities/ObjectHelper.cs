using DataStudio.Support;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace DataStudio.Common.Utilities
{
    /// <summary>
    /// Helpers shared by the views, models and support classes: names, times, paths, contract
    /// values, list view sorting and sizing, threads and progress dialogs.
    /// </summary>
    public static class ObjectHelper
    {
        #region Names

        /// <summary>
        /// Returns name if no existing name matches it, otherwise the name with the first free
        /// number: "name_1" (Underscore), "name (1)" (Parentheses) or "name 1" (None). The number
        /// is written with numberFormat, so "00#" gives "name_001".
        /// </summary>
        public static string FindUniqueName(this string name, List<string> existingNames, Enumerations.UniqueNameType uniqueNameType, string numberFormat = "", bool ignoreCase = false)
        {
            var comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
            var uniqueName = name;
            for (var number = 1; existingNames.Contains(uniqueName, comparer); number++)
            {
                var suffix = number.ToString(numberFormat);
                switch (uniqueNameType)
                {
                    case Enumerations.UniqueNameType.Underscore:
                        uniqueName = $"{name}_{suffix}";
                        break;
                    case Enumerations.UniqueNameType.Parentheses:
                        uniqueName = $"{name} ({suffix})";
                        break;
                    default:
                        uniqueName = $"{name} {suffix}";
                        break;
                }
            }
            return uniqueName;
        }

        /// <summary>
        /// The values that appear more than once, each listed once.
        /// </summary>
        public static List<string> GetDuplicates(this List<string> values)
        {
            return values.GroupBy(v => v).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        }

        #endregion

        #region Times

        /// <summary>
        /// hh:mm:ss, hours not wrapping at a day.
        /// </summary>
        public static string FormatTimeSeconds(TimeSpan timeSpan)
        {
            return $"{(int)timeSpan.TotalHours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
        }

        /// <summary>
        /// hh:mm:ss.fff
        /// </summary>
        public static string FormatTimeMilliseconds(TimeSpan timeSpan)
        {
            return $"{FormatTimeSeconds(timeSpan)}.{timeSpan.Milliseconds:000}";
        }

        /// <summary>
        /// Text of a running timer, in the "00:00:00" form the timers start from.
        /// </summary>
        public static string FormatTimer(TimeSpan timeSpan)
        {
            return FormatTimeSeconds(timeSpan);
        }

        public static string GetTimeElapsed(double milliseconds)
        {
            return FormatTimeSeconds(TimeSpan.FromMilliseconds(milliseconds));
        }

        #endregion

        #region Paths

        /// <summary>
        /// The path of toPath relative to the folder of the file fromPath. A path that is already
        /// relative is returned as it is, and one on another drive stays absolute.
        /// </summary>
        public static string MakeRelativePath(string fromPath, string toPath)
        {
            if (string.IsNullOrEmpty(toPath) || !Path.IsPathRooted(toPath))
            {
                return toPath;
            }
            return Path.GetRelativePath(Path.GetDirectoryName(fromPath), toPath);
        }

        #endregion

        #region Input contracts

        /// <summary>
        /// The contract type of a parameter; every type but a boolean or a list is edited as text.
        /// </summary>
        public static Enumerations.InputContractType GetInputContractType(string type)
        {
            switch (type?.ToLowerInvariant())
            {
                case "bool":
                case "boolean":
                    return Enumerations.InputContractType.Boolean;
                case "list":
                    return Enumerations.InputContractType.List;
                default:
                    return Enumerations.InputContractType.Text;
            }
        }

        /// <summary>
        /// Converts a parameter value to its contract type: int, float/numeric, bool/boolean,
        /// str/string or list. Numbers are read in the invariant culture. Returns null, after
        /// logging, when the value does not convert; a value of another type is returned as it is.
        /// </summary>
        public static object ConvertToValidType(string name, string type, object value)
        {
            if (value == null)
            {
                return null;
            }

            var text = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim();
            object converted = value;
            switch (type?.ToLowerInvariant())
            {
                case "int":
                case "integer":
                    converted = int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var intValue) ? intValue : null;
                    break;
                case "float":
                case "double":
                case "numeric":
                    converted = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var doubleValue) ? doubleValue : null;
                    break;
                case "bool":
                case "boolean":
                    converted = bool.TryParse(text, out var boolValue) ? boolValue : null;
                    break;
                case "str":
                case "string":
                    converted = text;
                    break;
                case "list":
                    converted = value is IEnumerable values && !(value is string) ? values.Cast<object>().ToList() : null;
                    break;
            }

            if (converted == null)
            {
                LogManager.Error($"'{name}' value '{text}' is not a valid {type}");
            }
            return converted;
        }

        #endregion

        #region Errors

        /// <summary>
        /// Logs where in the JSON reading stopped: property path, line and position.
        /// </summary>
        public static void PrintJsonPropertyDetails(Exception e)
        {
            switch (e)
            {
                case JsonReaderException readerException:
                    LogManager.Error($"Property '{readerException.Path}', line {readerException.LineNumber}, position {readerException.LinePosition}: {readerException.Message}");
                    break;
                case JsonSerializationException serializationException:
                    LogManager.Error($"Property '{serializationException.Path}', line {serializationException.LineNumber}, position {serializationException.LinePosition}: {serializationException.Message}");
                    break;
                default:
                    LogManager.Error(e.Message);
                    break;
            }
        }

        /// <summary>
        /// Keeps the Python frames of a stack trace ("File ..., line ..." and their code) and drops
        /// the .NET frames ("at ..."); a trace without Python frames is returned whole.
        /// </summary>
        public static string ParsePythonStackTrace(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace))
            {
                return "";
            }

            var pythonLines = stackTrace.Split('\n')
                .Select(l => l.TrimEnd('\r'))
                .Where(l => !string.IsNullOrWhiteSpace(l) && !l.TrimStart().StartsWith("at "))
                .ToList();
            return pythonLines.Count > 0 ? string.Join("\n", pythonLines) : stackTrace;
        }

        #endregion

        #region List views

        /// <summary>
        /// Sorts the list by the clicked column: ascending, or descending when the same column is
        /// clicked again while ascending. The arrow moves to the clicked header. Without sortBy the
        /// column's binding gives the property; headers with none are ignored.
        /// </summary>
        public static void ListViewSortColumnHandler(this ListView listView, GridViewColumnHeader column, ref GridViewColumnHeader lastSortColumn, ref SortAdorner lastSortAdorner, string sortBy = null)
        {
            sortBy = sortBy ?? SortByPropertName(column);
            if (string.IsNullOrEmpty(sortBy))
            {
                return;
            }

            if (lastSortColumn != null && lastSortAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(lastSortColumn)?.Remove(lastSortAdorner);
            }

            var direction = lastSortColumn == column && lastSortAdorner?.Direction == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;

            lastSortColumn = column;
            lastSortAdorner = new SortAdorner(column, direction);
            AdornerLayer.GetAdornerLayer(column)?.Add(lastSortAdorner);

            listView.Items.SortDescriptions.Clear();
            listView.Items.SortDescriptions.Add(new SortDescription(sortBy, direction));
        }

        /// <summary>
        /// The property a column shows: the path of its display binding, else of the first binding
        /// in its cell template; empty for a header without a column (the filler at the end).
        /// </summary>
        public static string SortByPropertName(GridViewColumnHeader column)
        {
            if (column?.Column == null)
            {
                return "";
            }
            if (column.Column.DisplayMemberBinding is Binding binding)
            {
                return binding.Path.Path;
            }
            return column.Column.CellTemplate != null ? ListViewGetSortBy(column) : "";
        }

        /// <summary>
        /// The path of the first binding in the column's cell template, or empty.
        /// </summary>
        public static string ListViewGetSortBy(GridViewColumnHeader column)
        {
            return GetBindingPath(column.Column.CellTemplate.LoadContent());
        }

        private static string GetBindingPath(DependencyObject element)
        {
            var localValues = element.GetLocalValueEnumerator();
            while (localValues.MoveNext())
            {
                var path = BindingOperations.GetBinding(element, localValues.Current.Property)?.Path?.Path;
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
            }

            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
            {
                var path = GetBindingPath(child);
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
            }
            return "";
        }

        /// <summary>
        /// Keeps a column being resized by its header grip between minWidth and maxWidth.
        /// </summary>
        public static void ListViewWidthHandler(this Thumb thumb, double maxWidth, double minWidth)
        {
            if (thumb?.TemplatedParent is GridViewColumnHeader header && header.Column != null)
            {
                if (header.Column.ActualWidth > maxWidth)
                {
                    header.Column.Width = maxWidth;
                }
                else if (header.Column.ActualWidth < minWidth)
                {
                    header.Column.Width = minWidth;
                }
            }
        }

        /// <summary>
        /// Scrolls the scroll viewer by the wheel movement and marks the event handled, so a
        /// control inside it does not swallow the wheel.
        /// </summary>
        public static void ScrollViewMousePreviewOffset(ScrollViewer scrollViewer, MouseWheelEventArgs e)
        {
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        #endregion

        #region Collections

        /// <summary>
        /// Removes every item that matches.
        /// </summary>
        public static void RemoveWhere<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            foreach (var item in collection.Where(predicate).ToList())
            {
                collection.Remove(item);
            }
        }

        #endregion

        #region Threads and dialogs

        /// <summary>
        /// Runs the action on the UI thread and waits for it; without an application it runs
        /// here.
        /// </summary>
        public static void ThreadInvoke(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Runs the action on a thread-pool thread without waiting for it.
        /// </summary>
        public static void RunBackgroundThread(Action action)
        {
            Task.Run(action);
        }

        /// <summary>
        /// Shows a progress dialog over the current window and returns its controller. Until the
        /// controller closes it, the project explorer counts a progress dialog as open.
        /// </summary>
        public static async Task<CustomDialogController> LoadProgressDialogController(string title, string message)
        {
            var progressController = await Application.Current.Dispatcher.Invoke(() => MainWindowSupport.CurrentWindow.ShowProgressAsync(title, message));
            ThreadInvoke(() =>
            {
                ProjectExplorerSupport.Model.IsProgressDialogOpen = true;
                ProjectExplorerSupport.CheckChildWindowState();
            });
            return new CustomDialogController(progressController, message);
        }

        #endregion
    }
}
