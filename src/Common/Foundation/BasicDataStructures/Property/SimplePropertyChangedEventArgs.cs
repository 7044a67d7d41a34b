/*
 * Holds three change sets for a property-changed event—additional-information names, changed keys
 * and metadata-changed keys—each as a function from item to bool. The static helpers copy these
 * sets from args of any value type M into args for R. They do this by rebuilding each set as a new
 * bidirectional dictionary, which lets a change event from one property be re-raised by another
 * with a different value type.
 */
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    [ComVisible(false)]
    public class SimplePropertyChangedEventArgs<T, R> : PropertyChangedEventArgs<T,R>
    {

        /// <summary>
        /// Creates fresh args and fills all three sets; any set missing in eA, or eA being null,
        /// leaves the matching set null.
        /// </summary>
        public static SimplePropertyChangedEventArgs<T, R> CreateForAll<M>(PropertyChangedEventArgs<T, M> eA)
        {
            SimplePropertyChangedEventArgs<T, R> result = new SimplePropertyChangedEventArgs<T, R>();
            FillAdditionalInformationChanged(result, eA);
            FillChanged(result, eA);
            FillMetaDataChanged(result, eA);
            return result;
        }

        /// <summary>
        /// Copies, rather than shares, the source set: the result is a new dictionary, so later
        /// changes to eA's function do not show up in e.
        /// </summary>
        public static void FillAdditionalInformationChanged<M>(SimplePropertyChangedEventArgs<T, R> e, PropertyChangedEventArgs<T, M> eA)
        {
            if (eA != null)
            {
                if (eA.AdditionalInformationChanged != null)
                {
                    // Takes the names that GetRelatedBackward yields for true and maps each to
                    // true in the copy.
                    IEnumerable<string> values = eA.AdditionalInformationChanged.GetRelatedBackward(true);
                    if (values != null)
                    {
                        ExtendedDictionaryBiDir<string, bool> bValues = new ExtendedDictionaryBiDir<string, bool>();
                        foreach (string t in values)
                        {
                            bValues[t] = true;
                        }
                        // If either eA's set or its backward lookup is null, this line is skipped
                        // and any set already on e is kept.
                        e.SetAdditionalInformationChanged(bValues);
                    }
                }
            }
        }

        public static void FillChanged<M>(SimplePropertyChangedEventArgs<T, R> e, PropertyChangedEventArgs<T, M> eA)
        {
            if (eA != null)
            {
                if (eA.Changed != null)
                {
                    // Same backward lookup and copy as for additional information, applied to the
                    // changed keys.
                    IEnumerable<T> values = eA.Changed.GetRelatedBackward(true);
                    if (values != null)
                    {
                        ExtendedDictionaryBiDir<T, bool> bValues = new ExtendedDictionaryBiDir<T, bool>();
                        foreach (T t in values)
                        {
                            bValues[t] = true;
                        }
                        e.SetChanged(bValues);
                    }
                }
            }
        }

        public static void FillMetaDataChanged<M>(SimplePropertyChangedEventArgs<T, R> e, PropertyChangedEventArgs<T, M> eA)
        {
            if (eA != null)
            {
                if (eA.MetaDataChanged != null)
                {
                    // Same copy again, for the metadata-change set.
                    IEnumerable<T> values = eA.MetaDataChanged.GetRelatedBackward(true);
                    if (values != null)
                    {
                        ExtendedDictionaryBiDir<T, bool> bValues = new ExtendedDictionaryBiDir<T, bool>();
                        foreach (T t in values)
                        {
                            bValues[t] = true;
                        }
                        e.SetMetaDataChanged(bValues);
                    }
                }
            }
        }



        #region Implementation
        public override IFunction<string, bool> AdditionalInformationChanged
        {
            get { return m_AdditionalInformationChanged; }
        }

        /// <summary>
        /// The set is stored by reference here, unlike the Fill helpers, which build a new
        /// dictionary.
        /// </summary>
        public void SetAdditionalInformationChanged(IFunction<string, bool> f)
        {
            m_AdditionalInformationChanged = f;
        }

        public override IFunction<T, bool> Changed
        {
            get
            {
                return m_Changed;
            }
        }

        public void SetChanged(IFunction<T, bool> f)
        {
            m_Changed = f;
        }

        public override IFunction<T, bool> MetaDataChanged
        {
            get
            {
                return m_MetaDataChanged;
            }
        }

        public void SetMetaDataChanged(IFunction<T, bool> f)
        {
            m_MetaDataChanged = f;
        }

        private IFunction<string, bool> m_AdditionalInformationChanged;
        private IFunction<T, bool> m_Changed;
        private IFunction<T, bool> m_MetaDataChanged;
        #endregion
    }
}
