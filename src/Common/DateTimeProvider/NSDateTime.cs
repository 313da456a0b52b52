/*
 * Singleton clock whose Now returns DateTime.Now, so callers read the local time through one
 * shared instance.
 */
using System;

namespace Torrimex.Obdatra.Common.DateTimeProvider
{
    public class NSDateTime
    {
        private static readonly NSDateTime _Instance = new NSDateTime();

        public static NSDateTime Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// The local time.
        /// </summary>
        public DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
