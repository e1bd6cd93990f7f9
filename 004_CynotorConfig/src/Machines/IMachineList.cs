/*
 * Callback receiving each Machine as it is added.
 */
namespace Cynotor.Config.Machines
{
    public interface IMachineList
    {
        void Added(Machine machine);
    }
}
