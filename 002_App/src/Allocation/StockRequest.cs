namespace Allocation
{
	internal class StockRequest
	{
	}
}
