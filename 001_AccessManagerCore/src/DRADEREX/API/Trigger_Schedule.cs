/*
 * An empty class: it holds no state and its constructor does nothing.
 */
using System.Net.Sockets;
using AccessManagerCore;
using System.ServiceModel.DomainServices.Server;


namespace DRADEREX.API
{
    public class Trigger_Schedule
    {

        public Trigger_Schedule()
        {
        }

    }
}
