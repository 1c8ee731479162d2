/*
 * Holds a fixed set of five MealData entries that can be enumerated and read by index; the set
 * can't be resized or replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections;
namespace TorleTor
{
    public class MealDataCollection : IEnumerable<MealData>
    {
        /// <summary>
        /// The list is filled with five instances up front, so every index from 0 to 4 always
        /// returns an object.
        /// </summary>
        private readonly List<MealData> _mealsData = new List<MealData>(MaxMealCount)
        {
            new MealData(),
            new MealData(),
            new MealData(),
            new MealData(),
            new MealData(),
        };

        #region IEnumerable<MealData> Members
        public IEnumerator<MealData> GetEnumerator()
        {
            return this._mealsData.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Indexer
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>MealData</returns>
        public MealData this[int index]
        {
            get
            {
                // An index outside 0 to 4 returns null instead of throwing; for example, this[5]
                // and this[-1] both give null.
                if (index >= 0 && index < MaxMealCount)
                {
                    return this._mealsData[index];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets Length
        /// </summary>
        public int Length
        {
            // Length is the fixed count of 5 and is not read from the list.
            get { return MaxMealCount; }
        }

        private const int MaxMealCount = 5;
    }
}
