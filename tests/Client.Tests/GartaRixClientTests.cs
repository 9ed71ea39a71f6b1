/*
 * Runs the fax client end to end against a fax service started in-process for each test. The tests
 * cover login by API key or by user and password, a rejected key, an outbound fax whose final
 * status arrives by push and again by polling, and an inbound TIFF dropped into the service inbox
 * that is pushed, fetched and marked received. Each test starts its own service and client and
 * disposes both, so tests share no state. Push tests first wait until the host counts one
 * listener, so no event can be published before the client is subscribed.
 */
using Xunit;
using System.Net;
using GartaRix.Client;
using GartaRix.Client.PushNotifications;
using GartaRix.Enrollment;

namespace Client.Tests;

public class GartaRixClientTests
{
    /// <summary>
    /// Upper bound for each push event; WaitAsync throws TimeoutException once it passes, so a
    /// missing event fails the test instead of hanging it.
    /// </summary>
    private static readonly TimeSpan EventWait = TimeSpan.FromSeconds(15);

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task GetFaxAccount_WithApiKeyOrUserPassword(bool apiKey)
    {
        await using var service = await FaxServiceRun.StartAsync();
        using var client = service.NewClient();
        if (apiKey)
            client.SetCredentials(FaxServiceRun.ApiKey);
        else
            client.SetCredentials(FaxServiceRun.User, FaxServiceRun.Password);

        var account = await client.GetFaxAccountAsync();

        Assert.Equal(FaxServiceRun.AccountName, account.Name);
        Assert.Equal(2, account.Ports);
        // StatusCode reflects the HTTP status of the client's last call, as the 401 test below
        // also relies on.
        Assert.Equal(HttpStatusCode.OK, client.StatusCode);
    }

    [Fact]
    public async Task WrongKey_AccountIsNullWith401_AndPushLoginFails()
    {
        await using var service = await FaxServiceRun.StartAsync();
        using var client = service.NewClient();
        client.SetCredentials("wrong-key");
        // RunContinuationsAsynchronously keeps the awaiting test from resuming on the thread that
        // raises the event. TrySetResult, unlike SetResult, quietly ignores any further error
        // events.
        var error = new TaskCompletionSource<FaxErrorEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        client.FaxErrorEvent += (_, e) => error.TrySetResult(e);

        // A rejected key makes the synchronous call return null rather than throw; the 401 is read
        // back from StatusCode afterwards.
        Assert.Null(client.GetFaxAccount());
        Assert.Equal(HttpStatusCode.Unauthorized, client.StatusCode);

        // The listener logs in with the same wrong key, so its failure is reported through
        // FaxErrorEvent instead of being thrown by StartPushListener.
        client.StartPushListener(false, service.Validation);
        var failure = await error.Task.WaitAsync(EventWait);
        Assert.IsType<PushClientException>(failure.Exception);
        Assert.Contains("authentication failed", failure.Message);
    }

    [Fact]
    public async Task SendFax_IsAcceptedThenCompletedByPush_AndByPoll()
    {
        await using var service = await FaxServiceRun.StartAsync();
        using var client = service.NewClient();
        client.SetCredentials(FaxServiceRun.ApiKey);
        var completed = new TaskCompletionSource<FaxStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Status events also report InProgress, so only a final result completes the source.
        client.FaxStatusEvent += (_, e) =>
        {
            if (e.Status.FaxResult != FaxResult.InProgress)
                completed.TrySetResult(e.Status);
        };
        client.StartPushListener(false, service.Validation);
        // Waiting for the host to count the listener ensures the completion push cannot be sent
        // before the channel is open.
        await FaxServiceRun.WaitUntil(() => service.Host.PushListenerCount == 1);

        // The send returns as soon as the job is accepted, still InProgress; the final result
        // arrives later by push.
        var accepted = await client.SendFaxAsync(new FaxSend { DialNumber = "5550001", FaxImage = FaxServiceRun.MakeTiff(2), Tag = "t1" });

        Assert.Equal(FaxResult.InProgress, accepted.FaxResult);
        var done = await completed.Task.WaitAsync(EventWait);
        Assert.Equal(accepted.JobId, done.JobId);
        Assert.Equal(FaxResult.Success, done.FaxResult);
        Assert.Equal(2, done.PagesDelivered);
        Assert.Equal("t1", done.Tag);
        // Polling by job id must agree with the pushed final status.
        Assert.Equal(FaxResult.Success, (await client.GetFaxStatusAsync(accepted.JobId.Value)).FaxResult);
        client.StopPushListener();
    }

    [Fact]
    public async Task DroppedTiff_IsPushed_Fetched_AndMarkedReceived()
    {
        await using var service = await FaxServiceRun.StartAsync();
        using var client = service.NewClient();
        client.SetCredentials(FaxServiceRun.User, FaxServiceRun.Password);
        var received = new TaskCompletionSource<FaxReceive>(TaskCreationOptions.RunContinuationsAsynchronously);
        client.FaxReceiveEvent += (_, e) => received.TrySetResult(e.Receive);
        client.StartPushListener(false, service.Validation);
        await FaxServiceRun.WaitUntil(() => service.Host.PushListenerCount == 1);
        var image = FaxServiceRun.MakeTiff(3);
        // The TIFF is written to a temp file and then moved, so it appears in the inbox only once
        // complete. Its file name comes back as the calling number.
        string temp = Path.GetTempFileName();
        File.WriteAllBytes(temp, image);
        File.Move(temp, Path.Combine(service.Inbox, "5550002.tif"));

        var pushed = await received.Task.WaitAsync(EventWait);

        Assert.Equal("5550002", pushed.CallingNumber);
        Assert.Equal(3, pushed.PagesReceived);
        Assert.Equal(1, client.GetUnreadFaxCount(0));
        // Assert.Single fails unless the unread list holds exactly one entry, and returns that
        // entry.
        var listed = Assert.Single(client.GetUnreadFaxList(10));
        Assert.Equal(pushed.JobId, listed.JobId);
        // The unread list carries job data without the image, so the image is fetched separately
        // by job id.
        Assert.Null(listed.FaxImage);
        Assert.Equal(image, client.GetFax(pushed.JobId, null).FaxImage);
        // Until SetFaxReceived is called the fax stays unread, so it is still the next unread fax.
        Assert.Equal(image, client.GetNextUnreadFax(true).FaxImage);

        Assert.True(client.SetFaxReceived(pushed.JobId, null, false));

        // Once the fax is marked received, the unread count drops to zero and no next unread fax
        // remains.
        Assert.Equal(0, client.GetUnreadFaxCount(0));
        Assert.Null(client.GetNextUnreadFax(true));
        client.StopPushListener();
    }

    [Fact]
    public void EnrollmentCode_TypedWithSpacesOrLowerCase_GivesTheSameKeys()
    {
        // A code typed with a space and lower-case letters must give the same RequestId and Seed
        // as the printed, hyphenated upper-case form.
        var typed = new GartaRixEnrollment("abcde fghjk");
        var printed = new GartaRixEnrollment("ABCDE-FGHJK");

        Assert.Equal(printed.RequestId, typed.RequestId);
        Assert.Equal(printed.Seed, typed.Seed);
    }
}
