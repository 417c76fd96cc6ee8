/*
 * Keeps one shared timestamp string, formatted with Resource.DateTimeFormat when the instance is
 * first requested. Every caller reads the same time until Reset captures the current time again.
 */
using MigrationCore.Properties;
using System;

namespace MigrationCore
{
    public class DateTimeHelper
    {
        #region Declaration Part

        private static DateTimeHelper instance;
        private string datetime;

        #endregion

        #region Constructor Part

        private DateTimeHelper()
        {
            // The time is fixed here, at the first access to Instance, not when the class is
            // loaded.
            datetime = DateTime.Now.ToString(Resource.DateTimeFormat);
        }

        #endregion

        #region Property Part

        public static DateTimeHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DateTimeHelper();
                }

                return instance;
            }
        }

        public string Datetime
        {
            get 
            { 
                return datetime; 
            }
        }

        #endregion

        public void Reset()
        {
            datetime = DateTime.Now.ToString(Resource.DateTimeFormat);
        }
        
    }
}
