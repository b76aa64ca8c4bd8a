/*
 * Collects the user's answer to Windows custom-pairing requests inside a panel.
 * PairingRequestedHandler switches on the request's pairing kind, takes a deferral where the user
 * must act, shows the matching controls on MainWindow's dispatcher and awaits one of three
 * TaskCompletionSource fields. The OK, verify, yes and no buttons, or Enter, complete the matching
 * field. HidePairingPanel completes all three with a negative result (null or false). Each wait
 * method creates its source and each Complete method sets a result once and clears the field. PIN
 * entry and PIN confirmation stop waiting after 30 seconds by default.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Windows.Devices.Enumeration;
using Windows.Security.Credentials;

namespace BluetoothManager.Model
{
    /// <summary>
    /// Interação lógica para PairingPanel.xaml
    /// </summary>
    public partial class PairingPanel : UserControl
    {
        public BluetoothManager.Class.ViewModels.DeviceInformationDisplay DevInfoDisp =>
            this.DataContext as BluetoothManager.Class.ViewModels.DeviceInformationDisplay;

        private readonly MainWindow main;

        /// <summary>
        /// Each field holds the one pending request of its kind, or null when none is pending.
        /// </summary>
        private TaskCompletionSource<string> providePinTaskSrc       = null;
        private TaskCompletionSource<bool>   confirmPinTaskSrc       = null;
        private TaskCompletionSource<PasswordCredential> providePasswordCredential = null;

        public PairingPanel()
        {
            InitializeComponent();
            main = MainWindow.Current;

            // KeyDown only reaches the control while it has keyboard focus, hence Focusable and
            // Focus.
            this.KeyDown += keyDown_Pressed;
            this.Focusable = true;
            this.Focus();
        }

        public async Task PairingRequestedHandler(
            DeviceInformationCustomPairing sender,
            DevicePairingRequestedEventArgs args)
        {
            Console.WriteLine($"PairingRequestedHandler chamado com PairingKind: {args.PairingKind}");
            Console.WriteLine("Pairing Requested: " + args.Pin);

            switch (args.PairingKind)
            {
                // Accepted straight away with no UI, so no deferral is needed.
                case DevicePairingKinds.ConfirmOnly:
                    args.Accept();
                    break;

                case DevicePairingKinds.DisplayPin:
                    // The deferral keeps the pairing operation waiting while this handler awaits;
                    // Complete releases it.
                    var displayPinDeferral = args.GetDeferral();
                    await MainWindow.Current.Dispatcher.InvokeAsync(() =>
                    {
                        ShowPairingPanel(
                            $"Insira este PIN em {DevInfoDisp?.Name ?? "dispositivo"} com o qual você está pareando.",
                            args.PairingKind);
                        // Set after ShowPairingPanel because that method clears this block and,
                        // for DisplayPin, fills it with the message text.
                        keyPinTextBlock.Text = args.Pin;
                    });
                    // Accepted right after the PIN is shown, without waiting for any user input.
                    args.Accept();
                    displayPinDeferral.Complete();
                    break;

                case DevicePairingKinds.ProvidePin:
                    var collectPinDeferral = args.GetDeferral();
                    await MainWindow.Current.Dispatcher.InvokeAsync(() =>
                    {
                        ShowPairingPanel(
                            $"Por favor digite o PIN exibido em {DevInfoDisp?.Name ?? "dispositivo"} que você está emparelhando.",
                            DevicePairingKinds.ProvidePin);
                        pinEntryTextBox.Text = args.Pin;
                    });
                    // A null or empty result, from a timeout, a closed panel or an empty box,
                    // leaves the request unaccepted, though the deferral is still completed.
                    var pin = await GetPinFromUserAsync();
                    if (!string.IsNullOrEmpty(pin))
                        args.Accept(pin.Trim());

                    Console.WriteLine("Deferral completo: " + pin);
                    collectPinDeferral.Complete();
                    break;

                case DevicePairingKinds.ProvidePasswordCredential:
                    var collectCredentialDeferral = args.GetDeferral();
                    PasswordCredential credential = new PasswordCredential();
                    // The async lambda runs as an async void action, so InvokeAsync finishes at
                    // the lambda's first await, not when the user answers; the deferral completed
                    // inside the lambda is what holds the pairing until then.
                    await MainWindow.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        // This call shows the credential panel itself, so no ShowPairingPanel call
                        // precedes it.
                        credential = await GetPasswordCredentialFromUserAsync();
                        if (credential != null)
                            args.AcceptWithPasswordCredential(credential);
                        collectCredentialDeferral.Complete();
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                    break;
                
                case DevicePairingKinds.ConfirmPinMatch:
                    var displayMessageDeferral = args.GetDeferral();
                    await MainWindow.Current.Dispatcher.InvokeAsync(() =>
                    {
                        ShowPairingPanel(
                            $"Confirme se o PIN em {DevInfoDisp?.Name ?? "dispositivo"} corresponder a este.",
                            DevicePairingKinds.ConfirmPinMatch);
                        keyPinTextBlock.Text = args.Pin;
                    });
                    // Waits up to the default 30000 ms; a timeout or the No button yields false
                    // and the request stays unaccepted.
                    var accept = await GetUserConfirmationAsync(args.Pin);
                    if (accept)
                        args.Accept();
                    Console.WriteLine($"Deferral completo: {accept}");
                    displayMessageDeferral.Complete();
                    break;

                // Other kinds take no deferral and are neither accepted nor shown.
                default:
                    break;
            }
        }

        /// <summary>
        /// Collapses the four groups and clears both text blocks before revealing the group for the
        /// kind. pairingPIN is made visible last for every kind, including ones the switch does not
        /// handle, which show only the empty container.
        /// </summary>
        public void ShowPairingPanel(string text, DevicePairingKinds pairingKind)
        {
            Console.WriteLine($"ShowPairingPanel chamado para {pairingKind}");
            pairingPIN.Visibility = System.Windows.Visibility.Collapsed;
            pins.Visibility = System.Windows.Visibility.Collapsed;
            conpin.Visibility = System.Windows.Visibility.Collapsed;
            nampass.Visibility = System.Windows.Visibility.Collapsed;

            keyPinTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            keyPinTextBlock.Text = string.Empty;
            pairingTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            pairingTextBlock.Text = string.Empty;

            switch (pairingKind)
            {
                case DevicePairingKinds.ConfirmOnly:
                case DevicePairingKinds.DisplayPin:
                    pairingTextBlock.Text = text;
                    // For DisplayPin the caller overwrites this with the PIN right after.
                    keyPinTextBlock.Text = text;
                    pins.Visibility = System.Windows.Visibility.Visible;
                    keyPinTextBlock.Visibility = System.Windows.Visibility.Visible;
                    pairingTextBlock.Visibility = System.Windows.Visibility.Visible;
                    break;

                case DevicePairingKinds.ProvidePin:
                    pairingTextBlock.Text = text;
                    pairingTextBlock.Visibility = System.Windows.Visibility.Visible;
                    pins.Visibility = System.Windows.Visibility.Visible;
                    conpin.Visibility = System.Windows.Visibility.Visible;
                    pinEntryTextBox.Visibility = System.Windows.Visibility.Visible;
                    okButton.Visibility = System.Windows.Visibility.Visible;
                    break;

                case DevicePairingKinds.ConfirmPinMatch:
                    pairingTextBlock.Text = text;
                    pins.Visibility = System.Windows.Visibility.Visible;
                    keyPinTextBlock.Visibility = System.Windows.Visibility.Visible;
                    pairingTextBlock.Visibility = System.Windows.Visibility.Visible;
                    yesno.Visibility = System.Windows.Visibility.Visible;
                    yesButton.Visibility = System.Windows.Visibility.Visible;
                    noButton.Visibility = System.Windows.Visibility.Visible;
                    break;

                case DevicePairingKinds.ProvidePasswordCredential:
                    pairingTextBlock.Text = text;
                    pairingTextBlock.Visibility = System.Windows.Visibility.Visible;
                    // Clears the boxes so a previous request's entries are not shown.
                    usernameEntryTextBox.Text = "";
                    passwordEntryTextBox.Text = "";
                    nampass.Visibility = System.Windows.Visibility.Visible;
                    passwordEntryTextBox.Visibility = System.Windows.Visibility.Visible;
                    usernameEntryTextBox.Visibility = System.Windows.Visibility.Visible;
                    verifyButton.Visibility = System.Windows.Visibility.Visible;
                    break;
            }

            pairingPIN.Visibility = System.Windows.Visibility.Visible;
            Console.WriteLine($"Visibilidade definida para {pairingPIN.Visibility}");
        }

        /// <summary>
        /// Lets every pending wait resume with null or false. After a button click the matching
        /// field is already null, so that call does nothing.
        /// </summary>
        public void HidePairingPanel()
        {
            pairingPIN.Visibility = System.Windows.Visibility.Collapsed;
            pairingTextBlock.Text = string.Empty;
            CompleteProvidePinTask(null);
            CompleteConfirmPinTask(false);
            CompletePasswordCredential();
        }

        public async Task<string> GetPinFromUserAsync()
        {
            // A still-pending earlier PIN request is completed with null before a new one begins.
            CompleteProvidePinTask(null);
            providePinTaskSrc = new TaskCompletionSource<string>();

            var timeoutTask  = Task.Delay(TimeSpan.FromSeconds(30));
            var pinTask      = providePinTaskSrc.Task;
            var completedTask = await Task.WhenAny(pinTask, timeoutTask);

            // On timeout the PIN source is still pending, and HidePairingPanel completes it with
            // null.
            if (completedTask == timeoutTask)
            {
                // The abandoned request's panel is closed too (that also completes the request).
                Dispatcher.Invoke(HidePairingPanel);
                return null;
            }

            // pinTask is already complete here, so this only returns its value.
            return await pinTask;
        }

        /// <summary>
        /// The IsCompleted check plus TrySetResult keep the result from being set twice. Clearing
        /// the field makes later calls do nothing until a new request starts.
        /// </summary>
        public void CompleteProvidePinTask(string pin = null)
        {
            if (providePinTaskSrc != null)
            {
                if (!providePinTaskSrc.Task.IsCompleted)
                    providePinTaskSrc?.TrySetResult(pin);

                providePinTaskSrc = null;
            }
        }

        /// <summary>
        /// Runs on the UI thread from the dispatcher lambda. The order is: an earlier request is
        /// finished with null, the panel is shown, then the new source is created.
        /// </summary>
        public async Task<PasswordCredential> GetPasswordCredentialFromUserAsync()
        {
            CompletePasswordCredential();
            ShowPairingPanel(
                "Por favor entre com a senha e nome de usuário",
                DevicePairingKinds.ProvidePasswordCredential);

            // Continuations run asynchronously, so the awaiting lambda does not resume inline
            // inside the button click that calls TrySetResult.
            providePasswordCredential = new TaskCompletionSource<PasswordCredential>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            return await providePasswordCredential.Task;
        }

        public void CompletePasswordCredential(string username = null, string password = null)
        {
            if (providePasswordCredential != null)
            {
                // An empty username produces a null credential even with a password. For example
                // "" and "x" give null and the request is not accepted.
                if (!string.IsNullOrEmpty(username))
                {
                    providePasswordCredential.TrySetResult(new PasswordCredential
                    {
                        UserName = username,
                        Password = password
                    });
                }
                else
                {
                    providePasswordCredential.TrySetResult(null);
                }
                providePasswordCredential = null;
            }
        }

        /// <summary>
        /// Returns true only from the yes button or Enter on it, and false from No,
        /// HidePairingPanel or the timeout.
        /// </summary>
        public async Task<bool> GetUserConfirmationAsync(string pin, int timeoutMilliseconds = 30000)
        {
            confirmPinTaskSrc = new TaskCompletionSource<bool>();

            var delayTask      = Task.Delay(timeoutMilliseconds);
            var confirmationTask = confirmPinTaskSrc.Task;
            var completedTask  = await Task.WhenAny(confirmationTask, delayTask);

            if (completedTask == delayTask)
            {
                Console.WriteLine("Tempo esgotado aguardando confirmação do usuário.");
                // Clears the field so a late click cannot complete a request nobody awaits.
                CompleteConfirmPinTask(false);
                return false;
            }

            return await confirmationTask;
        }

        public void CompleteConfirmPinTask(bool accept)
        {
            if (confirmPinTaskSrc != null)
            {
                if (!confirmPinTaskSrc.Task.IsCompleted)
                    confirmPinTaskSrc?.TrySetResult(accept);

                confirmPinTaskSrc = null;
            }
        }

        /// <summary>
        /// Enter goes to the first visible action in this order: PIN OK, then credential verify,
        /// then Yes. IsVisible is false whenever the pairingPIN container is hidden, so Enter does
        /// nothing then.
        /// </summary>
        private void keyDown_Pressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (pinEntryTextBox.Visibility == System.Windows.Visibility.Visible && okButton.IsVisible)
                {
                    okButton_Click(okButton, new System.Windows.RoutedEventArgs());
                }
                else if (usernameEntryTextBox.Visibility == System.Windows.Visibility.Visible &&
                         passwordEntryTextBox.Visibility == System.Windows.Visibility.Visible &&
                         verifyButton.IsVisible)
                {
                    verifyButton_Click(verifyButton, new System.Windows.RoutedEventArgs());
                }
                else if (yesButton.Visibility == System.Windows.Visibility.Visible && yesButton.IsVisible)
                {
                    yesButton_Click(yesButton, new System.Windows.RoutedEventArgs());
                }
            }
        }

        /// <summary>
        /// The typed text is set first. HidePairingPanel's own CompleteProvidePinTask(null) then
        /// finds the field null, so the text stands.
        /// </summary>
        public void okButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CompleteProvidePinTask(pinEntryTextBox.Text);
            Console.WriteLine("Botão OK foi pressionado!");
            HidePairingPanel();
            Console.WriteLine("O painel foi colapsado!");
        }

        public void verifyButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Completes the credential before hiding, so the hide's null result is ignored for it
            // while the other two waits get their defaults.
            CompletePasswordCredential(usernameEntryTextBox.Text, passwordEntryTextBox.Text);
            HidePairingPanel();
        }

        public void yesButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sets true before HidePairingPanel, whose CompleteConfirmPinTask(false) then has no
            // pending source.
            CompleteConfirmPinTask(true);
            Console.WriteLine("Botão sim foi pressionado!");
            HidePairingPanel();
            Console.WriteLine("O painel foi colapsado!");
        }

        public void noButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Declines explicitly; HidePairingPanel's own false would give the same result.
            CompleteConfirmPinTask(false);
            Console.WriteLine("Botão não foi pressionado!");
            HidePairingPanel();
            Console.WriteLine("O painel foi colapsado!");
        }
    }
}
