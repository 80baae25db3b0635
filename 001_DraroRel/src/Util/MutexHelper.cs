/*
 * Named system mutexes, one per Messages value, let a process claim a step that no second process
 * may claim while it runs. RegisterMessage builds the name from the enum value and RegisterMutex
 * creates the mutex, keeping it in a static list only when this call created the name. ReleaseAll,
 * meant to run once at exit, releases and closes every held mutex and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Threading;

namespace DraroRel.Util
{
    public static class MutexHelper
    {
        #region [Enums]

        public enum Messages
        {
            Open,
            Install_Started
        }

        #endregion

        #region [Constants]

        /// <summary>
        /// string.Format puts the enum member's name into {0}; the doubled braces come out as
        /// single literal braces, and the Global\ prefix makes the name visible across sessions.
        /// </summary>
        private static string _staticMutexId = "Global\\EvroTraInstaller{{25AB561A-6021-4379-96FF-8949DCE5D718-{0}}}";

        #endregion

        #region [Static Members]

        /// <summary>
        /// Keeps references so the named mutexes stay open until ReleaseAll closes them.
        /// </summary>
        private static List<Mutex> HeldMutexes = new List<Mutex>();

        #endregion

        #region [Statics]

        /// <summary>
        /// Returns true only when this call created the named mutex; if the name already exists
        /// elsewhere, the local handle is closed at once and false is returned.
        /// </summary>
        static Boolean RegisterMutex( string mutexName )
        {
            bool createdNewStaticMutex = false;

            // With initialOwner false no thread takes ownership, so only createdNew shows whether
            // the name already existed.
            var mutex = new Mutex( false, mutexName, out createdNewStaticMutex );
            if (!createdNewStaticMutex)
            {
                Trace.TraceInformation(string.Format("Mutex '{0}' already exists - exiting", mutexName)); 
                mutex.Close();
                return false;
            }

            HeldMutexes.Add( mutex );
            return true;
        }

        public static Boolean RegisterMessage(Messages message)
        {
            // Enum formatting yields the member name, so Messages.Open puts "Open" into the
            // template.
            var mutexName = string.Format( _staticMutexId, message );
            return RegisterMutex( mutexName );
        }

        public static void ReleaseAll()
        {
            foreach( var mutex in HeldMutexes )
            {
                try
                {
                    // WaitOne takes ownership first because ReleaseMutex needs the calling thread
                    // to own the mutex; any failure is logged and the handle is still closed
                    // below.
                    mutex.WaitOne();
                    mutex.ReleaseMutex();
                }
                catch( Exception exc )
                {
                    Trace.TraceError( "[Mutexing] Error releasing mutex. Error: {0}", exc.ToString() );
                }
                mutex.Close();
            }
            // Emptying the list makes a second call do nothing instead of touching closed handles.
            HeldMutexes.Clear();
        }

        #endregion
    }
}
