/*
 * Stop levels for user code, from First (0) to Last (99); the first five are ten apart.
 */
namespace Cynotor.Ng.Stoppable
{
    public enum UserStopLevel
    {
        First = 0,
        Second = 10,
        Third = 20,
        Fourth = 30,
        Fifth = 40,
        Last = 99,
    }
}
