/// <summary>
/// Internal contract for objects that hand themselves back to a pool.
/// </summary>
internal interface IPoolable
{
	void ReturnToPool();
}
