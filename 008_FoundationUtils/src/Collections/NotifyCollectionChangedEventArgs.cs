/*
 * Wraps the standard collection-change event arguments with a type parameter, so handlers can read
 * added and removed items as IList<T>. Constructors that take T or IList<T> pass their arguments
 * straight to the base constructor. Those that take object or a non-generic IList first run
 * TypeSafetyGuard, which throws ArgumentException for any item that is not a T. Reads go through
 * NewItems and OldItems, which prefer the internal generic lists and fall back to the base lists.
 * NewGenericItems and OldGenericItems then return that list as is when it is already an IList<T>,
 * or build a cast copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Foundation.Utils.Collections
{
    /// <summary>
    /// (More) Type Safe Generic version of <see cref="NotifyCollectionChangedEventArgs"/>
    /// </summary>
    /// <typeparam name="T">Type to make the Event Args generic to.</typeparam>
    /// <seealso cref="NotifyCollectionChangedEventArgs"/>
    /// <seealso cref="NotifyCollectionChangedEventHandler"/> 
    public class NotifyCollectionChangedEventArgs<T> : NotifyCollectionChangedEventArgs
    {
        //Type T supers New, OldItems
        protected internal List<T> _newGenericItems;
        /// <summary>
        /// Never assigned in this class; NewItems and OldItems fall back to the base lists unless a
        /// subclass or same-assembly code sets these fields.
        /// </summary>
        protected internal List<T> _oldGenericItems;

        //we cannot "super" the "cache" values on the base type so need to redefine all convenience methods for proper operation...
        public IList NewItems {get { return _newGenericItems ?? base.NewItems; }}

        /// <summary>
        /// Like NewItems, this hides rather than overrides the base property, so code holding the
        /// object as the non-generic base type reads base.OldItems and never sees _oldGenericItems.
        /// </summary>
        public IList OldItems {get { return _oldGenericItems ?? base.OldItems; }}

        //Type safe collection items for new...
        public IList<T> NewGenericItems 
        {
            get
            {
                // A null list, as for a Remove event's new items, yields null rather than an empty
                // list.
                if(NewItems == null)
                {
                    return null;
                }

                // When the list is already an IList<T>, such as a List<T> placed in
                // _newGenericItems, it is returned directly without copying.
                var returnValue = NewItems as IList<T>;
                if(returnValue != null)
                {
                    return returnValue;
                }
                else
                {
                    // Otherwise each element is cast to T into a new List<T>, for example a single
                    // changed item 5 with T = int gives [5]. Each read builds a fresh list, so
                    // edits to the result are not seen by later reads.
                    returnValue = NewItems.Cast<object>().Select(elt => (T)elt).ToList();
                    return returnValue;
                } 
            }
        }

        //Type safe collection items for previous...
        public IList<T> OldGenericItems 
        {
            get
            {
                if(OldItems == null)
                {
                    return null;
                }

                // Same lookup as NewGenericItems, applied to the removed or replaced items.
                var returnValue = OldItems as IList<T>;
                if(returnValue != null)
                {
                    return returnValue;
                }
                else
                {
                    // The cast here relies on the guarded constructors having admitted only T
                    // items.
                    returnValue = OldItems.Cast<object>().Select((elt) => (T)elt).ToList();
                    return returnValue;
                } 
            }
        }

        #region Casting Ctors
        /// <summary>
        /// Typed overloads skip TypeSafetyGuard because the compiler already limits their arguments
        /// to T.
        /// </summary>
        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, T changedGenericItem)
            :base(action, changedGenericItem)
        {
        }

        /// <summary>
        /// The guard runs inside the constructor initializer, so a mismatched item throws before
        /// the base class is initialised and no instance is produced.
        /// </summary>
        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem)
            :base(action, TypeSafetyGuard(changedItem))
        {
        }

        public NotifyCollectionChangedEventArgs(T changedGenericItem, int index, NotifyCollectionChangedAction action)
            :base(action, changedGenericItem, index)
        {
        }

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem, int index)
            :base(action, TypeSafetyGuard(changedItem), index)
        {
        }

        /// <summary>
        /// Every element of the list is checked, not only the first.
        /// </summary>
        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList changedItems) 
            :base(action, TypeSafetyGuard(changedItems))
        {
        }

        public NotifyCollectionChangedEventArgs(IList<T> changedGenericItems, NotifyCollectionChangedAction action) 
            :base(action, changedGenericItems)
        {
        }

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList changedItems, int startingIndex) 
            :base(action, TypeSafetyGuard(changedItems), startingIndex)
        {
        }

        public NotifyCollectionChangedEventArgs(T newGenericItem, T oldGenericItem, NotifyCollectionChangedAction action) 
            :base(action, newGenericItem, oldGenericItem)
        {
        }

        /// <summary>
        /// Both the new and old items are checked, the new one first, so a bad new item throws
        /// before the old one is examined.
        /// </summary>
        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object newItem, object oldItem)
            :base(action, TypeSafetyGuard(newItem), TypeSafetyGuard(oldItem))
        {
        }

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object newItem, object oldItem, int index) 
            :base(action, TypeSafetyGuard(newItem), TypeSafetyGuard(oldItem), index)
        {
        }

        public NotifyCollectionChangedEventArgs(T newGenericItem, T oldGenericItem, int index, NotifyCollectionChangedAction action) 
            :base(action, newGenericItem, oldGenericItem, index)
        {
        }

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList newItems, IList oldItems) 
            :base(action, TypeSafetyGuard(newItems), TypeSafetyGuard(oldItems))
        {
        }

        public NotifyCollectionChangedEventArgs(IList<T> newGenericItems, IList<T> oldGenericItems, NotifyCollectionChangedAction action) 
            :base(action, newGenericItems, oldGenericItems)
        {
        }

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList newItems, IList oldItems, int startingIndex) 
            :base(action, TypeSafetyGuard(newItems), TypeSafetyGuard(oldItems), startingIndex)
        {
        }

        public NotifyCollectionChangedEventArgs(IList<T> newGenericItems, IList<T> oldGenericItems, int startingIndex, NotifyCollectionChangedAction action) 
            :base(action, newGenericItems, oldGenericItems, startingIndex)
        {
        }

        /// <summary>
        /// Follows the base Move ordering, where index is the item's new position and oldIndex is
        /// its previous one.
        /// </summary>
        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object changedItem, int index, int oldIndex) 
            :base(action, TypeSafetyGuard(changedItem), index, oldIndex)
        {
        }

        public NotifyCollectionChangedEventArgs(T changedGenericItem, int index, int oldIndex, NotifyCollectionChangedAction action) 
            :base(action, changedGenericItem, index, oldIndex)
        {
        }

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList changedItems, int index, int oldIndex) 
            :base(action, TypeSafetyGuard(changedItems), index, oldIndex)
        {
        }

        public NotifyCollectionChangedEventArgs(IList<T> changedGenericItems, int index, int oldIndex, NotifyCollectionChangedAction action) 
            :base(action, changedGenericItems, index, oldIndex)
        {
        }

        //Type Safety & Type Safety Checks

        protected static IList TypeSafetyGuard(IList objs)
        {
            // A null list passes through as null, which the base constructors accept for the
            // matching action.
            if(objs == null)
            {
                return null;
            }

            // Stops at the first element that is not a T. The guard gives no index or element
            // count for that element.
            foreach(var elt in objs)
            {
                TypeSafetyGuard(elt);
            }

            // The same list instance is returned so the guard can wrap a base-constructor argument
            // inline.
            return objs;
        }

        //detect mismatched specializations at runtime...
        protected static object TypeSafetyGuard(object obj)
        {
            // Null is accepted for any T, including value types, because there is no instance to
            // test.
            if(obj == null) 
            {
                return null;
            }

            // Assignability check: a subclass of T or a class implementing interface T is accepted,
            // so T = object accepts any instance.
            if(!(obj is T))
            {
                // The message reports the item's runtime type next to T to show the mismatch.
                throw new ArgumentException("Type " + obj.GetType() + "inconsistent with Generic Type" + typeof(T));
            }

            // The object is returned unchanged so the call can sit directly in a base(...)
            // argument list.
            return obj;
        }

        #endregion 
    }
}
