using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using BluetoothManager.Class.Helpers;

namespace BluetoothManager.Class.Services
{
    /// <summary>
    /// Serviço responsável por gerenciar conexões Bluetooth de áudio (A2DP, HFP, Headset, AVRCP)
    /// </summary>
    public class BluetoothConnectionService
    {
        // Mantém sockets ativos em memória, usando chave composta (DeviceId:ProfileGuid)
        public static readonly ConcurrentDictionary<string, StreamSocket> ActiveSockets = new ConcurrentDictionary<string, StreamSocket>();

        /// <summary>
        /// Tenta conectar ao dispositivo Bluetooth usando diferentes perfis de áudio
        /// </summary>
        public static async Task<bool> TryConnectAsync(DeviceInformation deviceInfo)
        {
            if (deviceInfo == null || string.IsNullOrWhiteSpace(deviceInfo.Id))
            {
                Debug.WriteLine("Device ID inválido ou nulo.");
                return false;
            }

            Debug.WriteLine($"Tentando conectar ao dispositivo: {deviceInfo.Name}, ID: {deviceInfo.Id}");

            // Atualiza as informações do dispositivo
            DeviceInformation updatedDeviceInfo = await DevInfoHelper.TryGetUpdatedDeviceInformationAsync(deviceInfo.Id);
            if (updatedDeviceInfo == null)
            {
                Debug.WriteLine("Falha ao atualizar DeviceInformation.");
                return false;
            }

            // Verifica se já existe alguma conexão ativa deste dispositivo
            if (IsAnyProfileConnected(updatedDeviceInfo.Id))
            {
                // Any tracked socket for this ID counts as connected, whichever profile it belongs
                // to. Another socket is not opened.
                Debug.WriteLine("Já existe uma conexão ativa com este dispositivo.");
                return true;
            }

            // Verificar se o dispositivo está pareado
            if (!updatedDeviceInfo.Pairing.IsPaired)
            {
                Debug.WriteLine("Dispositivo ainda não está pareado. Cancelando conexão.");
                return false;
            }

            // Acessar BluetoothDevice
            BluetoothDevice bluetoothDevice;
            try
            {
                bluetoothDevice = await BluetoothDevice.FromIdAsync(updatedDeviceInfo.Id);
            }
            catch (ArgumentException ex)
            {
                Debug.WriteLine("Erro ao obter BluetoothDevice: " + ex.Message);
                return false;
            }

            if (bluetoothDevice == null)
            {
                Debug.WriteLine("Falha ao obter BluetoothDevice. Cancelando conexão.");
                return false;
            }

            Debug.WriteLine($"Status de conexão do dispositivo: {bluetoothDevice.ConnectionStatus}");

            // This returns true when the system reports the device as connected, even though this
            // class has no socket for it.
            if (bluetoothDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
            {
                Debug.WriteLine("O dispositivo já está conectado.");
                return true;
            }

            var audioProfiles = new (Guid Guid, string Name)[]
            {
                (BASHelper.A2dpGuid, "A2DP"),
                (BASHelper.HfpGuid, "HFP"),
                (BASHelper.HeadsetGuid, "Headset"),
                (BASHelper.AvrcpGuid, "AVRCP")
            };

            bool connected = false;
            StreamSocket activeSocket = null;
            string successfulProfile = null;

            // Every profile is tried, not just until the first success. The break only leaves the
            // inner loop after the first working service of a profile. If several profiles
            // succeed, one socket stays open for each of them.
            foreach (var (ProfileGuid, ProfileName) in audioProfiles)
            {
                Debug.WriteLine($"Tentando conectar com perfil {ProfileName}...");

                var rfcommServices = await bluetoothDevice.GetRfcommServicesForIdAsync(RfcommServiceId.FromUuid(ProfileGuid));
                Debug.WriteLine($"Serviços encontrados para {ProfileName}: {rfcommServices.Services.Count}");

                if (rfcommServices.Services.Count == 0)
                {
                    Debug.WriteLine($"Nenhum serviço encontrado para o perfil {ProfileName}.");
                }

                foreach (var serviceInfo in rfcommServices.Services)
                {
                    StreamSocket socket = null;
                    try
                    {
                        socket = new StreamSocket();

                        await socket.ConnectAsync(serviceInfo.ConnectionHostName, serviceInfo.ConnectionServiceName);

                        string socketKey = GetSocketKey(updatedDeviceInfo.Id, ProfileGuid);
                        // The key has the form deviceId:profileGuid. A second socket for the same
                        // device and profile replaces the stored one without disposing it.
                        ActiveSockets[socketKey] = socket;

                        Debug.WriteLine($"Conectado com sucesso usando perfil {ProfileName}. Chave do socket: {socketKey}");

                        // Priorizar A2DP como ativo; senão, o primeiro perfil conectado
                        if (activeSocket == null || ProfileName == "A2DP")
                        {
                            activeSocket = socket;
                            successfulProfile = ProfileName;
                        }

                        connected = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine($"Erro ao conectar com perfil {ProfileName}: {ex.Message}");
                        socket?.Dispose();

                        // Exemplo de tratamento específico para HostUnreachable
                        if (ex.Message.Contains("inoperante"))
                        {
                            Debug.WriteLine("Host de destino inoperante. Aguardando antes de tentar novamente.");
                            await Task.Delay(5000); // Espera antes de retentar
                        }
                    }
                }
            }

            if (connected)
            {
                Debug.WriteLine($"Perfis conectados com sucesso. Perfil preferido: {successfulProfile}");

                // Tenta garantir A2DP como perfil primário
                bool switchedToA2dp = await EnsureA2dpAsPrimaryProfileAsync(updatedDeviceInfo, successfulProfile);

                // The result depends on EnsureA2dpAsPrimaryProfileAsync. A2DP is preferred whenever
                // it connects; when it did not, the device stays on the profile that did and this
                // returns true.
                return switchedToA2dp; // Apenas finaliza a tentativa de conexão
            }
            else
            {
                Debug.WriteLine("Nenhum perfil de áudio pôde ser conectado.");
                return false;
            }
        }

        /// <summary>
        /// This flag is static, so it is shared by all devices and all callers. It stops
        /// EnsureA2dpAsPrimaryProfileAsync from starting another disconnect and reconnect while the
        /// nested TryConnectAsync call runs. That nested call reaches
        /// EnsureA2dpAsPrimaryProfileAsync with the flag still set, gets true, and the recursion
        /// ends after one level.
        /// </summary>
        private static bool isReconnectingA2dp = false;

        /// <summary>
        /// Garante que o perfil A2DP seja usado como o perfil primário, reconectando se necessário.
        /// </summary>
        /// <param name="deviceInfo">Informações do dispositivo.</param>
        /// <param name="bestProfile">Perfil atualmente conectado como preferido.</param>
        /// <returns>True se o perfil primário foi alterado ou já estava configurado, False se não foi possível.</returns>
        private static async Task<bool> EnsureA2dpAsPrimaryProfileAsync(DeviceInformation deviceInfo, string bestProfile)
        {
            // Se o perfil atual não é A2DP, há um socket A2DP e não estamos já tentando reconectar,
            // inicie o processo. Sem A2DP, a reconexão repetiria a mesma tentativa.
            if (bestProfile != "A2DP" && !isReconnectingA2dp
                && ActiveSockets.ContainsKey(GetSocketKey(deviceInfo.Id, BASHelper.A2dpGuid)))
            {
                try
                {
                    // The flag is set before the disconnect and cleared in finally, so a failed
                    // disconnect or reconnect cannot leave it set.
                    isReconnectingA2dp = true;  // Marca que o processo de reconexão está em andamento

                    Debug.WriteLine("Alterando a conexão primária para A2DP.");

                    // Desconectar o perfil atual (não conectado como A2DP)
                    await TryDisconnectAsync(deviceInfo);  // Desconectar o perfil atual

                    // Agora reconectar com A2DP
                    return await TryConnectAsync(deviceInfo);  // Tenta reconectar com A2DP
                }
                finally
                {
                    isReconnectingA2dp = false;  // Marca que o processo terminou
                }
            }

            // Se já estiver em A2DP, ou se A2DP não conectou, não faz nada
            return true;
        }

        /// <summary>
        /// Tenta desconectar todas as conexões de áudio (A2DP, HFP, Headset, AVRCP) do dispositivo.
        /// </summary>
        /// <param name="deviceInfo">Informações do dispositivo a ser desconectado.</param>
        /// <returns>True se a desconexão foi bem-sucedida ou False se falhou.</returns>
        public static async Task<bool> TryDisconnectAsync(DeviceInformation deviceInfo)
        {
            if (deviceInfo == null || string.IsNullOrWhiteSpace(deviceInfo.Id))
            {
                Debug.WriteLine("Device ID inválido ou nulo.");
                return false;
            }

            var audioProfileGuids = new[]
            {
                BASHelper.A2dpGuid,
                BASHelper.HfpGuid,
                BASHelper.HeadsetGuid,
                BASHelper.AvrcpGuid
            };

            // Identifica sockets que são para os perfis de áudio
            var audioKeys = ActiveSockets.Keys
                .Where(k => k.StartsWith(deviceInfo.Id + ":", StringComparison.OrdinalIgnoreCase))
                .Where(k =>
                {
                    // The GUID is read from the last colon-separated segment. Matching relies on
                    // the key prefix deviceId plus ":", so a device ID that itself contains colons
                    // still yields the GUID from the end.
                    var guidPart = k.Split(':').Last();
                    // Only keys whose suffix parses to one of the four audio GUIDs are closed.
                    // Other keys for the device stay in ActiveSockets.
                    return Guid.TryParse(guidPart, out var guid) && audioProfileGuids.Contains(guid);
                })
                .ToList();

            if (audioKeys.Count == 0)
            {
                Debug.WriteLine("Nenhuma conexão de áudio ativa encontrada para este dispositivo.");
                // An empty match returns false, so callers cannot tell "nothing to close" apart
                // from a failure.
                return false;
            }

            // Desconectar cada socket de áudio (A2DP, HFP, Headset, AVRCP)
            foreach (var key in audioKeys)
            {
                if (ActiveSockets.TryGetValue(key, out var socket))
                {
                    try
                    {
                        // The key is removed only after Dispose finishes. If Dispose throws, the
                        // entry stays, and IsAnyProfileConnected keeps reporting the device as
                        // connected.
                        await Task.Run(() => socket.Dispose());
                        ActiveSockets.TryRemove(key, out _);
                        Debug.WriteLine($"Desconectado do perfil de áudio. Socket: {key}");
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine($"Erro ao desconectar do perfil de áudio: {ex.Message}");
                    }
                }
            }

            // This returns true even if some sockets failed to dispose.
            Debug.WriteLine("Perfis de áudio foram desconectados com sucesso.");
            return true;
        }

        /// <summary>
        /// Retorna os perfis ativos para um dispositivo Bluetooth conectado.
        /// </summary>
        /// <param name="deviceId">ID do dispositivo</param>
        /// <returns>Lista de perfis ativos, como A2DP, HFP, Headset, AVRCP.</returns>
        public static List<string> GetActiveProfiles(string deviceId)
        {
            return ActiveSockets.Keys
                .Where(k => k.StartsWith(deviceId + ":", StringComparison.OrdinalIgnoreCase))
                .Select(k =>
                {
                    // The last segment is used for the same reason as in TryDisconnectAsync.
                    var guidPart = k.Split(':').Last();
                    if (Guid.TryParse(guidPart, out var guid))
                    {
                        // Utilizando o helper para obter o nome do perfil a partir do GUID
                        return BASHelper.GetProfileNameFromGuid(guid);
                    }
                    // Keys whose suffix is not a GUID map to this label and are kept. The null
                    // filter below only drops names for which BASHelper returns null.
                    return "Desconhecido";
                })
                .Where(name => name != null) // Exclui perfis desconhecidos, se necessário
                .ToList();
        }



        // Função para gerar a chave de socket
        public static string GetSocketKey(string deviceId, Guid profileGuid)
        {
            // IsAnyProfileConnected, GetActiveProfiles and TryDisconnectAsync split this format on
            // ":" and match its prefix, so it must stay in step with them.
            return $"{deviceId}:{profileGuid}";
        }

        /// <summary>
        /// Verifica se o dispositivo está conectado a qualquer um dos perfis de áudio.
        /// </summary>
        public static bool IsAnyProfileConnected(string deviceId)
        {
            // The prefix match ignores case, so IDs that differ only in letter case refer to the
            // same entries.
            var keysDebug = ActiveSockets.Keys.Where(k => k.StartsWith(deviceId + ":", StringComparison.OrdinalIgnoreCase)).ToList();

            if (keysDebug.Count > 0)
            {
                Debug.WriteLine("Chaves atuais em ActiveSockets: " + string.Join(", ", keysDebug));
                return true;
            }

            Debug.WriteLine("Nenhuma conexão ativa encontrada para o dispositivo: " + deviceId);
            return false;
        }



        /// <summary>
        /// One source per instance. Starting a new watcher cancels and replaces it, so only the
        /// newest token is used by later calls.
        /// </summary>
        public CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Inicia um watcher que reconecta o dispositivo se a conexão cair
        /// </summary>
        public void StartConnectionWatcher(DeviceInformation deviceInfo, int intervalSeconds = 10)
{
    // Cancela qualquer watcher anterior antes de iniciar um novo
    _cts?.Cancel();
    // The old watcher is cancelled and the source replaced before the ID is checked. An invalid
    // call therefore still stops a watcher that is already running.
    _cts = new CancellationTokenSource();

    if (string.IsNullOrWhiteSpace(deviceInfo?.Id))
    {
        Debug.WriteLine("ID do dispositivo inválido. Cancelando monitoramento.");
        return;
    }

    // The loop keeps this watcher's own token, so replacing _cts never revives an old loop.
    var token = _cts.Token;
    Task.Run(async () =>
    {
        while (!token.IsCancellationRequested)
        {
            await MonitorConnectionAsync(deviceInfo);
            // Cancelling during this wait throws TaskCanceledException. That exception is outside
            // MonitorConnectionAsync's catch, so it ends the background task rather than being
            // logged. With the default of 10, a check runs about every 10 seconds plus the time
            // the check takes.
            await Task.Delay(TimeSpan.FromSeconds(intervalSeconds), token);
        }
    }, token);
}


        /// <summary>
        /// Para o watcher de conexão.
        /// </summary>
        public void StopConnectionWatcher()
        {
            // This does the same as StopWatcher.
            _cts?.Cancel();
        }

        /// <summary>
        /// Método que faz a monitoração de conexão e reconexão.
        /// </summary>
   private async Task MonitorConnectionAsync(DeviceInformation originalDeviceInfo)
{
    // Failures are only logged, so one bad check does not stop the watcher loop.
    try
    {
        if (string.IsNullOrWhiteSpace(originalDeviceInfo?.Id))
        {
            Debug.WriteLine("ID do dispositivo inválido. Cancelando monitoramento.");
            return;
        }

        // The information is fetched again on each pass so that pairing state is current, rather
        // than taken from the object captured when the watcher started.
        var deviceInfo = await DevInfoHelper.TryGetUpdatedDeviceInformationAsync(originalDeviceInfo.Id);
        if (deviceInfo == null)
        {
            Debug.WriteLine("DeviceInformation não pôde ser atualizado.");
            return;
        }

        if (!deviceInfo.Pairing.IsPaired)
        {
            Debug.WriteLine($"Dispositivo {deviceInfo.Name} não está pareado. Ignorando reconexão.");
            return;
        }

        // Unlike TryConnectAsync, an ArgumentException here is caught by the general handler
        // below.
        var device = await BluetoothDevice.FromIdAsync(deviceInfo.Id);
        if (device == null)
        {
            return;
        }

        Debug.WriteLine($"Monitorando dispositivo: {deviceInfo.Name}, status de conexão: {device.ConnectionStatus}");

        // Despite the summary, this check only logs. It never reconnects, and a disconnected
        // device produces no log line here.
        if (device.ConnectionStatus == BluetoothConnectionStatus.Connected)
        {
            // Se o dispositivo está conectado, logar os perfis ativos (usando ActiveSockets)
            var activeProfiles = BluetoothConnectionService.GetActiveProfiles(deviceInfo.Id);
            if (activeProfiles.Any())
            {
                Debug.WriteLine($"Perfis ativos para {deviceInfo.Name}: {string.Join(", ", activeProfiles)}");
            }
            else
            {
                Debug.WriteLine($"Dispositivo {deviceInfo.Name} está conectado, mas nenhum perfil ativo foi detectado nos sockets.");
            }
        }

    }
    catch (TaskCanceledException)
    {
        Debug.WriteLine("Watcher cancelado de forma controlada.");
    }
    catch (Exception ex)
    {
        Debug.WriteLine($"Erro em MonitorConnectionAsync: {ex.Message}");
    }
}
        /// <summary>
        /// Cancela o monitoramento da conexão do Bluetooth.
        /// </summary>
        public void StopWatcher()
        {
            // This does the same as StopConnectionWatcher.
            _cts?.Cancel();
        }
            }
}
