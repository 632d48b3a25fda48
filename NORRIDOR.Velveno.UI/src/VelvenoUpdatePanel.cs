/*
 * Shows the installed version, checks for a newer release and, on request, downloads it, launches
 * the installer and closes the owning form. Check compares parsed versions to set updateAvailable,
 * which ShowActions turns into visible buttons. Install confirms with the user, stages the
 * download, launches the installer and stores the staged result in PendingWork before closing the
 * owner. The cancellation field is non-null only while either operation runs, so overlapping calls
 * return early; the cancel button and disposal cancel it.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NORRIDOR.Velveno.UI;

internal sealed class VelvenoUpdatePanel : UserControl
{
    private bool updateAvailable;
    private CancellationTokenSource cancellation;
    private VelvenoRelease release;
    /// <summary>
    /// Checked before the confirmation and again after the download, because an aircraft state
    /// operation can start while downloading.
    /// </summary>
    private readonly Func<bool> busy;
    private readonly Form owner;
    public string PendingWork { get; private set; }
    private readonly Label status = new() { AutoSize = true };
    private readonly Button install = new() { Text = "Download and install", AutoSize = true, Visible = false };
    private readonly Button cancel = new() { Text = "Cancel download", AutoSize = true, Visible = false };
    private readonly FlowLayoutPanel buttons = new() { Width = 780, Height = 40, Visible = false };

    public VelvenoUpdatePanel(Form owner, Func<bool> busy)
    {
        this.owner = owner;
        this.busy = busy;
        Width = 840;
        Height = 75;
        BackColor = Color.White;
        var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(12) };
        layout.Controls.Add(new Label { Text = "VELVENO updates · Installed " + VelvenoUpdateService.InstalledVersion, AutoSize = true, Font = new Font("Segoe UI", 11f, FontStyle.Bold) });
        layout.Controls.Add(status);
        buttons.Controls.Add(install);
        buttons.Controls.Add(cancel);
        layout.Controls.Add(buttons);
        Controls.Add(layout);
        install.Click += async (_, _) => await Install();
        cancel.Click += (_, _) => cancellation?.Cancel();
        Disposed += (_, _) => cancellation?.Cancel();
    }

    private void ShowActions(bool downloading)
    {
        install.Visible = updateAvailable && !downloading;
        cancel.Visible = downloading;
        buttons.Visible = updateAvailable || downloading;
        // The taller height makes room for the button row.
        Height = updateAvailable || downloading ? 115 : 75;
    }

    public async Task Check()
    {
        if (cancellation != null) return;
        updateAvailable = false; ShowActions(false);
        status.Text = "Checking for updates…";
        cancellation = new CancellationTokenSource();
        try
        {
            release = await VelvenoUpdateService.Check(cancellation.Token);
            // Disposing the panel cancels the token; if the release still arrives afterwards, the
            // result is dropped without touching the controls.
            if (IsDisposed) return;
            // Only a strictly greater release version is offered; an equal or older one reports up
            // to date.
            bool available = VelvenoUpdateService.ParseVersion(release.Version) > VelvenoUpdateService.ParseVersion(VelvenoUpdateService.InstalledVersion);
            status.Text = available ? "Update available: " + release.Version : "VELVENO is up to date.";
            updateAvailable = available; ShowActions(false);
        }
        catch (Exception ex) { if (!IsDisposed) status.Text = "Update check unavailable: " + ex.Message; UiDiagnosticsLog.Write("Update check", ex.Message); }
        finally { cancellation.Dispose(); cancellation = null; }
    }

    private async Task Install()
    {
        if (cancellation != null || !updateAvailable) return;
        if (busy()) { status.Text = "Wait for the aircraft state operation to finish before updating."; return; }
        // The release's own warning is appended to the prompt; anything but OK leaves the panel
        // unchanged.
        if (MessageBox.Show(owner, "Download this update, close VELVENO and disconnect its services, then install and restart? Update only when VELVENO is not needed for your flight.\r\n\r\n" + release.Warning, "Update VELVENO", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
        cancellation = new CancellationTokenSource(); ShowActions(true); status.Text = "Downloading update…";
        try
        {
            // Progress<int> posts reports to the context captured when it is created, here the UI
            // thread, so the label can be set directly; p is a percentage.
            var stage = await VelvenoUpdateService.Stage(release, new Progress<int>(p => { if (!IsDisposed) status.Text = "Downloading update: " + p + "%"; }), cancellation.Token);
            if (IsDisposed) return;
            // The cancel button is hidden because the token is no longer consulted from here on.
            cancel.Visible = false; status.Text = "Preparing to restart VELVENO…";
            if (busy()) throw new InvalidOperationException("An aircraft state operation is now active. Wait and try again.");
            VelvenoUpdateInstaller.Launch(stage, release);
            PendingWork = stage; owner.Close();
            // Close returns with the form still alive when closing is cancelled; PendingWork is
            // then cleared, and the finally block restores the buttons.
            if (!owner.IsDisposed) { PendingWork = null; status.Text = "Shutdown cancelled; update not installed."; }
        }
        catch (OperationCanceledException) { if (!IsDisposed) status.Text = "Download cancelled."; }
        catch (Exception ex) { UiDiagnosticsLog.Write("Update failed", ex); if (!IsDisposed) status.Text = "Update failed: " + ex.Message; }
        finally { if (!IsDisposed) ShowActions(false); cancellation.Dispose(); cancellation = null; }
    }
}
