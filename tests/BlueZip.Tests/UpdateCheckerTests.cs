/*
 * Checks that UpdateChecker.CheckAsync skips a check made within a day of the last one, and that a
 * failed request is reported without recording a check time.
 */
using BlueZip.App.Services;
using Xunit;

namespace BlueZip.Tests;

// The manifest's host (updates.example) never resolves, so a request that goes out fails.
public class UpdateCheckerTests
{
    [Fact]
    public async Task A_check_within_a_day_of_the_last_makes_no_request_and_changes_nothing()
    {
        // 23 hours ago is inside the one-day window, so no request may be made and the stored time
        // stays as it was.
        var last = DateTime.UtcNow.AddHours(-23);
        var settings = new AppSettings { LastUpdateCheckUtc = last };

        var result = await UpdateChecker.CheckAsync(settings);

        Assert.Equal(new UpdateChecker.CheckResult(null, false), result);
        Assert.Equal(last, settings.LastUpdateCheckUtc);
    }

    [Fact]
    public async Task A_check_that_cannot_reach_the_host_fails_and_leaves_the_last_check_unset()
    {
        var settings = new AppSettings();

        var result = await UpdateChecker.CheckAsync(settings);

        Assert.Equal(new UpdateChecker.CheckResult(null, true), result);
        // A failed check records no time, so the next call will try again.
        Assert.Null(settings.LastUpdateCheckUtc);
    }
}
