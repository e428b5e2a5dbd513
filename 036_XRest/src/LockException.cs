using System;
using System.Threading;

namespace XRest
{
    public class LockException : Exception
    {
        public LockException()
            : base("Unable to acquire lock on the object.")
        {
        }
    }
    
    // Represents a lockable object.
    internal class LockEnabledObject
    {
        // Captures lock status.
        private bool IsLocked { get; set; }
        // Captures lock object.
        private readonly object _lockObj = new object();
        /// <summary>
        /// Guid.Empty marks "no owner"; LockOn returns it on failure, so it is never a valid token.
        /// </summary>
        private Guid _lockOwner = Guid.Empty;
        /// <summary>
        /// Constructor.
        /// </summary>
        public LockEnabledObject()
        {
            IsLocked = false;
        }
        /// <summary>
        /// Method to lock the object.
        /// </summary>
        /// <param name="throwExceptionOnLockFailure">throw an exception if could not acquire the lock</param>
        /// <returns>id of the lock owner</returns>
        public Guid LockOn(bool throwExceptionOnLockFailure)
        {
            // The monitor only guards reading and writing the flag, and is held for at most one
            // call; the logical lock stays set after the monitor is released.
            var lockObtained = false;
            try
            {
                // This waits at most 300 ms for the monitor. A timeout is treated the same as
                // finding the object already locked.
                Monitor.TryEnter(_lockObj, 300, ref lockObtained);
                if (lockObtained && !IsLocked)
                {
                    // Set lock.
                    IsLocked = true;
                    // A new GUID per lock means only the caller that took it can release it, and a
                    // token from an earlier lock cannot unlock a later one.
                    _lockOwner = Guid.NewGuid();
                    return _lockOwner;
                }
                // The exception is thrown inside the try block, so the finally block still
                // releases the monitor.
                if (throwExceptionOnLockFailure)
                {
                    throw new LockException();
                }
                // error, no lock obtained or already locked
                return Guid.Empty;
            }
            finally
            {
                // Ensure that the lock is released.
                if (lockObtained)
                    Monitor.Exit(_lockObj);
            }
        }
        /// <summary>
        /// Method to release the lock on the object.
        /// </summary>
        /// <param name="lockOwner">Owner of the lock.</param>
        /// <returns>Whether lock has been released.</returns>
        public bool LockOff(Guid lockOwner)
        {
            var lockObtained = false;
            try
            {
                Monitor.TryEnter(_lockObj, 300, ref lockObtained);
                if (lockObtained) // only allow to lock off to the person who has locked on
                {
                    // A wrong token, Guid.Empty, or an unlocked state returns false and changes
                    // nothing. A monitor timeout also returns false, so the caller may need to
                    // retry.
                    if (IsLocked && _lockOwner.Equals(lockOwner))
                    {
                        // Unset lock.
                        IsLocked = false;
                        _lockOwner = Guid.Empty;
                        return true;
                    }
                    return false;
                }
                return false;
            }
            finally
            {
                // Ensure that the lock is released.
                if (lockObtained)
                    Monitor.Exit(_lockObj);
            }
        }
    }
}
