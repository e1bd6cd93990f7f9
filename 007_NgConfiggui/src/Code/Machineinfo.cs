/*
 * Holds a machine's name and its management server as two settable strings.
 */
namespace NgConfig.gui.Code
{
    public class Machineinfo
    {
        public string Name { get; set; }
        public string ManagementServer { get; set; }
        public Machineinfo()
        { }
        
    }
}
