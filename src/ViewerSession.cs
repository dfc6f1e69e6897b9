/*
 * Enum with two session kinds, Persistent and Temporary.
 */
namespace LordaRen;

public enum ViewerSession
{
    Persistent,
    Temporary
}
