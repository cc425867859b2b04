/*
 * Keeps returned SeizeRequest objects in a last-in, first-out singly linked list through their
 * pool links. Rent pops the head, or creates a new request when the list is empty, and then
 * initializes it.
 */
using Resources2;
using Storage;
namespace Routing
{
    class SeizeRequestPool
    {
        private SeizeRequest head;
        public SeizeRequest Rent(Definitions.TokenRunSpace2 y,
                    ObjectRunSpace z,
                    EnumGridProperty? aa = null,
                    NumericExpression? ab = null,
                    NumericExpression? ac = null,
                    bool ad = false)
        {
            SeizeRequest fe;

            if (head == null)
                fe = new SeizeRequest();
            else
            {
                fe = head;
                head = fe.GetNextInPool();
                fe.SetNextInPool(null);
            }
            fe.Initialize(y, z, aa, ab, ac, ad);
            return fe;
        }
        public void Return(SeizeRequest y)
        {
            // The request is reset before it is linked in, so every pooled object sits with its
            // requirements cleared.
            y.ResetForPool();
            y.SetNextInPool(head);
            head = y;
        }
    }
}
