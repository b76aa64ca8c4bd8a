using System;

namespace BluetoothManager.Class.Services
{
    /// Enumeração que representa os perfis de áudio Bluetooth suportados
    [Flags]
    public enum AudioProfile
    {
        /// <summary>Nenhum perfil de áudio específico</summary>
        None = 0,
        
        /// <summary>Perfil A2DP (Advanced Audio Distribution Profile) - áudio estéreo</summary>
        A2dp = 0x0001,
        
        /// <summary>Perfil Headset</summary>
        Headset = 0x0002,
        
        /// <summary>Perfil Hands-Free</summary>
        Hfp = 0x0004
    }
}
