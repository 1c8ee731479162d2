/*
 * Base class for devices with a clock: unless a subclass overrides them, GetDateTime returns
 * DateTime.MinValue and SetDateTime throws NotSupportedException.
 */
using System;

namespace TorleTor
{
    public class Device : Hardware
    {

        #region Get Set DateTime
        public virtual DateTime GetDateTime()
        {
            return DateTime.MinValue;
        }
        public virtual void SetDateTime(DateTime DateTime)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
