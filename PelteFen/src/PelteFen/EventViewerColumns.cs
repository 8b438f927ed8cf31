/*
 * Enumerates event viewer column names in order, starting at zero with DATE.
 */
namespace PelteFen
{
    enum EventViewerColumns
    {
        DATE,
        TIME,
        TYPE,
        SOURCE,
        CATEGORY,
        DETAILS,
        SIZE
    }
}
