/*
 * Internal contract to append a text form to a shared StringBuilder.
 */
using System.Text;

namespace Cynotor.Ng.Messaging
{
    internal interface IToStringable
    {
        void ToString(ref StringBuilder sb);
    }
}
