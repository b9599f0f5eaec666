/*
 * Three-state choice; None is 0, so it is the default value.
 */
namespace SELDALOR.Vsx
{
    internal enum MatrixSelection
    {
        None,
        Disabled,
        Enabled
    };
}
