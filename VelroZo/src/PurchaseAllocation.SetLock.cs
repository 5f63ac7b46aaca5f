/*
 * Takes a user lock on this allocation's supplier through UserLock, using this object's connection
 * and user, and returns whether it succeeded, with failure text left in ErrorMsg.
 */
using System;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class PurchaseAllocation
    {
        public Boolean SetLock()
        {
            try
            {
                bool blnLocked;
                UserLock sysLock = new UserLock();
                sysLock.Connection = this.Connection;
                sysLock.UserID = UserID;

                // With no supplier (ID zero or below), no lock is attempted and the method returns
                // true.
                if (intSupplierID > 0)
                {
                    try
                    {
                        sysLock.LockCode = "SA";
                        sysLock.LockUNO = SupplierID;
                        blnLocked = sysLock.Insertlock();
                        if (blnLocked == false)
                        {
                            // The lock's own message is followed by a phrase naming what was
                            // locked.
                            ErrorMsg = sysLock.ErrorMsg + "this Supplier Allocation";
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }
    }
}
