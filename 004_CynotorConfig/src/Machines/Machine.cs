/*
 * Pairs a machine name with the management server that listed it.
 */
namespace Cynotor.Config.Machines
{
    public class Machine
    {
        public string Name { get; set; }
        public string ManagementService { get; set; }
    }
}
