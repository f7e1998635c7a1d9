/*
 * An ObservableCollection with a Title that raises PropertyChanged when it changes, so bound views
 * can show each group under its heading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Common.Models
{
    public class Group<T> : ObservableCollection<T>
    {
        private string title;

        public Group(string title)
        {
            Title = title;
        }
        public Group(string title, IEnumerable<T> items) : base(items)
        {
            Title = title;
        }

        public string Title
        {
            get => title;
            set
            {
                // An ordinal-equal value returns early, so setting the same title raises no event.
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
            }
        }
    }
}
