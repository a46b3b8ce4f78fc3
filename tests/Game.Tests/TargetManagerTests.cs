/*
 * Exercises TargetManager's id allocation with a minimal ITargetable that only carries an id. Each
 * test calls Init and Reset first, because the manager is used through static calls and keeps its
 * ids between tests.
 */
using Xunit;

// Save files refer to entities by the ids TargetManager hands out.
public class TargetManagerTests
{
    class Target : ITargetable
    {
        public int targetID { get; set; }
    }

    [Fact]
    public void LoadedIdsRaiseTheCounterAndIdsWrapPastTheLargestSkippingThoseInUse()
    {
        TargetManager.Init();
        TargetManager.Reset();
        var loaded = new Target();
        // Adding with an explicit id, as loading does, moves the counter past it, so the next
        // automatic id is 501.
        TargetManager.Add(loaded, 500);
        var next = new Target();
        TargetManager.Add(next);
        Assert.Equal(501, next.targetID);
        Assert.Same(loaded, TargetManager.Get(500));

        TargetManager.Add(new Target(), 0);
        // With 0 and (1 << 24) - 1, the largest id, both taken, the next id wraps and skips 0,
        // landing on 1.
        TargetManager.Add(new Target(), (1 << 24) - 1);
        var wrapped = new Target();
        TargetManager.Add(wrapped);
        Assert.Equal(1, wrapped.targetID);
    }

    [Fact]
    public void TargetsSavedUnderOneIdGetNewIdsWhenFixed()
    {
        TargetManager.Init();
        TargetManager.Reset();
        var kept = new Target();
        TargetManager.Add(kept, 7);
        var duplicate = new Target { targetID = 7 };
        // duplicate holds 7, which kept already owns; queued in targetsToFix, it gets the next
        // free id, 8, and the queue is emptied.
        TargetManager.targetsToFix.Add(duplicate);

        TargetManager.FixInvalidTargets();

        Assert.Equal(8, duplicate.targetID);
        Assert.Same(duplicate, TargetManager.Get(8));
        Assert.Empty(TargetManager.targetsToFix);
    }
}
