using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;

namespace BluetoothManager.Class.Helpers
{
    /// <summary>
    /// Maps the four audio profile service UUIDs to display names and probes a device over RFCOMM
    /// to see which of them it exposes.
    /// </summary>
    public static class BASHelper
    {
        // Perfis de áudio padrão
        public static readonly Guid A2dpGuid = Guid.Parse("0000110b-0000-1000-8000-00805f9b34fb"); // Áudio estéreo
        /// <summary>
        /// These UUIDs share the Bluetooth base UUID; only the leading 16-bit short id differs per
        /// profile.
        /// </summary>
        public static readonly Guid HeadsetGuid = Guid.Parse("00001108-0000-1000-8000-00805f9b34fb"); // Headset
        public static readonly Guid HfpGuid = Guid.Parse("0000111e-0000-1000-8000-00805f9b34fb"); // Hands-free
        public static readonly Guid AvrcpGuid = Guid.Parse("0000110e-0000-1000-8000-00805f9b34fb"); // Controlo remoto de mídia
        
        // Dicionário de nomes de perfis de áudio
        private static readonly Dictionary<Guid, string> AudioProfileNames = new Dictionary<Guid, string>
        {
            { A2dpGuid, "A2DP (Áudio Estéreo)" },
            { HeadsetGuid, "HSP (Headset Profile)" },
            { HfpGuid, "HFP (Mãos-livres)" },
            { AvrcpGuid, "AVRCP (Controle Remoto de Mídia)" }
        };
        
        
        /// Obtém o nome comercial correspondente ao GUID fornecido
        public static string GetProfileName(Guid guid)
        {
            // Returns null for any GUID outside the four audio profiles, so callers must handle a
            // missing name.
            if (AudioProfileNames.TryGetValue(guid, out string name))
                return name;
                
            return null;
        }
        
        /// Obtém o nome curto do perfil (A2DP, HFP, etc) correspondente ao GUID fornecido
        public static string GetProfileNameFromGuid(Guid guid)
        {
            // Unlike GetProfileName, this yields short labels; the two lookups must be kept in
            // step when a profile is added.
            if (guid == A2dpGuid) return "A2DP";
            if (guid == HfpGuid) return "HFP";
            if (guid == HeadsetGuid) return "Headset";
            if (guid == AvrcpGuid) return "AVRCP";
            
            return null;
        }

     
         /// Verifica se o dispositivo suporta qualquer um dos perfis de áudio
         /// <param name="deviceInfo">Informações do dispositivo</param>
         /// <returns>True se o dispositivo suporta qualquer um dos perfis de áudio</returns>
        public static async Task<bool> SupportsAnyAudioProfileAsync(DeviceInformation deviceInfo)
        {
            // Failures and unreachable devices yield an empty list, so they read as false here
            // rather than throwing.
            var profiles = await GetSupportedAudioProfilesAsync(deviceInfo);
            return profiles.Count > 0;
        }
        

         /// Obtém a lista de perfis de áudio suportados pelo dispositivo
         /// <param name="deviceInfo">Informações do dispositivo</param>
         /// <returns>Lista de nomes dos perfis suportados</returns>
        public static async Task<List<string>> GetSupportedAudioProfilesAsync(DeviceInformation deviceInfo)
        {
            // Order follows the dictionary's enumeration of AudioProfileNames, not any ranking of
            // the profiles.
            var detailedProfiles = await GetSupportedAudioProfilesDetailedAsync(deviceInfo);
            return detailedProfiles.ConvertAll(p => p.Name);
        }
        
        /// Obtém a lista detalhada de perfis de áudio suportados pelo dispositivo com GUIDs
        /// <param name="deviceInfo">Informações do dispositivo</param>
        /// <returns>Lista de objetos AudioProfileInfo contendo GUIDs e nomes</returns>
        public static async Task<List<AudioProfileInfo>> GetSupportedAudioProfilesDetailedAsync(DeviceInformation deviceInfo)
        {
            List<AudioProfileInfo> supportedProfiles = new List<AudioProfileInfo>();
            
            // A null device or empty id gives an empty list instead of an exception.
            if (deviceInfo == null || string.IsNullOrEmpty(deviceInfo.Id))
                return supportedProfiles;
            
            // Any error stops the probe but keeps the profiles already found, so the result can be
            // partial.
            try
            {
                // Atualiza as informações do dispositivo para obter os serviços mais recentes
                var updatedDeviceInfo = await DevInfoHelper.TryGetUpdatedDeviceInformationAsync(deviceInfo.Id);
                
                // Se não conseguir atualizar, usa as informações originais
                if (updatedDeviceInfo == null)
                    updatedDeviceInfo = deviceInfo;
                
                // Obtém o dispositivo Bluetooth, liberado ao fim da sondagem
                using var device = await BluetoothDevice.FromIdAsync(updatedDeviceInfo.Id);
                // FromIdAsync can return null when the device is not reachable; the result is then
                // empty.
                if (device == null)
                    return supportedProfiles;

                // Verifica cada perfil de áudio
                foreach (var profile in AudioProfileNames)
                {
                    // One RFCOMM query per profile runs in sequence, so total latency grows with
                    // the number of profiles.
                    var servicesResult = await device.GetRfcommServicesForIdAsync(RfcommServiceId.FromUuid(profile.Key));
                    
                    // A profile counts as supported only if at least one matching service record
                    // is returned.
                    if (servicesResult.Services.Count > 0)
                    {
                        System.Diagnostics.Debug.WriteLine($"Dispositivo {deviceInfo.Name} suporta: {profile.Value} ({profile.Key})");
                        supportedProfiles.Add(new AudioProfileInfo(profile.Key, profile.Value));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Erro ao obter perfis de áudio para {deviceInfo.Name}: {ex.Message}");
            }
            
            return supportedProfiles;
        }
    }

    /// Classe que representa informações sobre um perfil de áudio Bluetooth
    public class AudioProfileInfo
    {
        public Guid Guid { get; }
        public string Name { get; }

        /// <summary>
        /// Immutable pairing of a profile GUID with its display name.
        /// </summary>
        public AudioProfileInfo(Guid guid, string name)
        {
            Guid = guid;
            Name = name;
        }
    }
}
