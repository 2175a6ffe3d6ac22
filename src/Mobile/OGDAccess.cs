/*
 * Holds one shared OGDDataAccess in a static field, null until assigned.
 */
using BusinessLogic;
using Mobile;

namespace Mobile
{
    class OGDAccess
    {
        public static OGDDataAccess ogddacc_access;
    }
}
