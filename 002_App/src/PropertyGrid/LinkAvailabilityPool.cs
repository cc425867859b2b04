/*
 * Recycles LinkAvailability objects through a singly linked free list threaded by their next-free
 * link. Acquire pops the head, or allocates a new object when the list is empty, and then
 * initializes it. Release clears the object's state and pushes it back, so the most recently
 * released object is the next one reused.
 */
using GalteZa;
using GalteZa.Extensions;


namespace PropertyGrid
{
    class LinkAvailabilityPool
    {
        public Properties2.LinkAvailability Acquire(Definitions.TokenRunSpace2 transporter, Nodes.TravelingEntity link, Nodes.LinkElement2 startingNode)
        {
            Properties2.LinkAvailability availability;
            if (_firstFree == null)
                availability = new Properties2.LinkAvailability();
            else
            {
                availability = _firstFree;
                _firstFree = availability.GetNextFree();
                availability.SetNextFree(null);
            }

            availability.Initialize(transporter, link, startingNode);

            return availability;
        }

        public void Release(Properties2.LinkAvailability token)
        {
            token.ClearState();
            token.SetNextFree(_firstFree);
            _firstFree = token;
        }

        Properties2.LinkAvailability _firstFree;
    }
}
