/*
 * Builds the dashboard for signed-in users from outbox totals, per-state counts filtered by the
 * configured ServiceId, the print job count, and the scheduler's channel count and online state.
 * It also shows one page of outbox items ordered by scheduled time.
 */
using GartaRix.Data;
using GartaRix.Integration.Service.Extensions;
using GartaRix.Integration.Service.Models;
using GartaRix.Integration.Service.Models.DmlQueries;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace GartaRix.Integration.Service.Controllers;

/// <summary>
///     dashboard: outbox counts, channels and a page of outbox items
/// </summary>
[Authorize]
public class DashboardController : Controller
{
    private readonly IAsyncRepository<Outbox> _outbox;
    private readonly IAsyncRepository<PrintJob> _printJobs;
    private readonly ISchedulerService _scheduler;
    private readonly Settings _settings;

    public DashboardController(IAsyncRepository<Outbox> outbox, IAsyncRepository<PrintJob> printJobs, ISchedulerService scheduler, IOptionsMonitor<Settings> settings)
    {
        _outbox = outbox;
        _printJobs = printJobs;
        _scheduler = scheduler;
        // Settings are read once here, so a change shows only in controllers created afterwards.
        _settings = settings.CurrentValue;
    }

    public async Task<IActionResult> Index(int? page = 1)
    {
        const int pageSize = Constants.PageSize;
        // Page 1 skips nothing, and page 3 skips two pages of Constants.PageSize items.
        var skip = (page!.Value - 1) * pageSize;
        // This unfiltered total drives TotalPages, so paging covers every outbox row, not only
        // this service's.
        var count = await _outbox.CountAsync();

        var model = new ActivityViewModel
        {
            Count = count,
            Channels = _scheduler.MaxChannels,
            Pending = await _outbox.CountAsync(new OutboxPendingCountQuery { ServiceId = _settings.ServiceId }),
            Active = await _outbox.CountAsync(new OutboxActiveCountQuery { ServiceId = _settings.ServiceId }),
            Hold = await _outbox.CountAsync(new OutboxHoldCountQuery { ServiceId = _settings.ServiceId }),
            PrintJobs = await _printJobs.CountAsync(),
            OutboxItems = _outbox.All()
                .OrderBy(o => o.ScheduledOn)
                .Skip(skip)
                .Take(pageSize),
            TotalPages = count.ToPages(pageSize),
            Page = page.Value,
            TZ = _settings.Defaults.TZ,
            OnlineState = _scheduler.OnlineState
        };

        return View(model);
    }
}
