/*
 * Legacy dependency state, Up (0) or Down (1), and the up and down callbacks a subscriber
 * implements.
 */
namespace Cynotor.Ng.Dependency
{
    public enum EDependencyState
    {
        Up                              = 0,
        Down                            = 1
    }
    public interface IDependency
    {
        void IDependencyUp(object SystemReference, object ClientReference);
        void IDependencyDown(object SystemReference, object ClientReference);

    }

}
