/*
 * Keeps a live, filtered view of an observable collection. The constructor fills it with matching
 * items, and each later source change is replayed onto the base collection. Only items that pass
 * the predicate are added, while removals pass every old item on. The predicate is tested only
 * when an item arrives, so later changes to an item do not move it in or out.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace CSM.Common
{
    public class FilteredBindingCollection<TElement> : BindingCollection<TElement>
    {
        private readonly Func<TElement, bool> _predicate;
        private readonly ObservableCollection<TElement> _source;

        public FilteredBindingCollection(ObservableCollection<TElement> source, Func<TElement, bool> predicate)
        {
            _source = source;
            _source.CollectionChanged += source_CollectionChanged;

            _predicate = predicate;
            
            Reset(_source.Where(_predicate));
        }

        private void source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    AddRange(e.NewItems.Cast<TElement>().Where(_predicate));
                    break;
                // Moves are ignored, so the view's order need not follow the source.
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveRange(e.OldItems.Cast<TElement>());
                    break;
                case NotifyCollectionChangedAction.Replace:
                    ReplaceRange(e.OldItems.Cast<TElement>(), e.NewItems.Cast<TElement>().Where(_predicate));						
                    break;
                case NotifyCollectionChangedAction.Reset:
                    Reset(_source.Where(_predicate));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
