/*
 * Stand-in for the fingerprint scanner SDK (UCBioBSP), which this machine does not have: only the
 * members the suite calls. The "scanner" is a file: Capture reads the finger on the sensor from the
 * file named by the environment variable UCBIOBSP_DEDO (no file: CAPTURE_FAILED) on an opened device.
 * A FIR is the 400-byte template itself (the file's first 400 bytes, zero-padded); a text FIR is
 * its Base64; FastSearch identifies a stored FIR whose template bytes equal the probe's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UNIONCOMM.SDK.UCBioBSP
{
    public class UCBioAPI
    {
        public const int TAMANHO_TEMPLATE = 400;

        public enum Error : uint
        {
            NONE = 0,
            INVALID_HANDLE = 0x0001,
            INVALID_POINTER = 0x0002,
            DEVICE_NOT_OPENED = 0x0101,
            CAPTURE_FAILED = 0x0201,
            FASTSEARCH_INIT_FAIL = 0x0301,
            FASTSEARCH_NOT_FOUND = 0x0302,
            FASTSEARCH_DUPLICATED_ID = 0x0303,
        }

        public static class Type
        {
            public class HFIR
            {
                internal readonly byte[] Template;
                internal HFIR(byte[] template) { Template = template; }
            }

            public struct INIT_INFO_0 { public uint TemplateFormat; }

            public struct VERSION { public uint Major; public uint Minor; }

            public struct DEVICE_INFO_EX
            {
                public short NameID;
                public short Instance;
                public string Name;
                public string Description;
            }

            public class FIR_TEXTENCODE
            {
                public bool IsWideChar;
                public string TextFIR;
            }

            public class FIR_PAYLOAD { public byte[] Data; }

            public struct WINDOW_OPTION { public uint WindowStyle; }

            public enum WINDOW_STYLE : uint { POPUP = 0, INVISIBLE = 1 }

            public enum TEMPLATE_TYPE { SIZE400 = 400, SUPREMA = 401 }

            public enum FIR_PURPOSE { VERIFY = 1, IDENTIFY = 2, ENROLL = 3 }

            internal static byte[] Ajustar(byte[] dados)
            {
                byte[] template = new byte[TAMANHO_TEMPLATE];
                Array.Copy(dados, template, Math.Min(dados.Length, TAMANHO_TEMPLATE));
                return template;
            }
        }

        private const short DISPOSITIVO = 1;
        private short dispositivoAberto = -1;

        public uint SetInitInfo(Type.INIT_INFO_0 info)
        {
            return (uint)Error.NONE;
        }

        public uint GetVersion(out Type.VERSION versao)
        {
            versao = new Type.VERSION { Major = 1, Minor = 0 };
            return (uint)Error.NONE;
        }

        /// <summary>One scanner: the sensor file.</summary>
        public uint EnumerateDevice(out uint quantidade, out short[] nomes, out Type.DEVICE_INFO_EX[] dispositivos)
        {
            quantidade = 1;
            nomes = new short[] { DISPOSITIVO };
            dispositivos = new[] { new Type.DEVICE_INFO_EX { NameID = DISPOSITIVO, Instance = 0, Name = "Simulado", Description = "UCBIOBSP_DEDO" } };
            return (uint)Error.NONE;
        }

        /// <summary>0xFF (auto-detect) or the one scanner opens it.</summary>
        public uint OpenDevice(short id)
        {
            if (id != 0xFF && (id & 0xFF) != DISPOSITIVO)
                return (uint)Error.DEVICE_NOT_OPENED;
            dispositivoAberto = DISPOSITIVO;
            return (uint)Error.NONE;
        }

        public uint CloseDevice(short id)
        {
            dispositivoAberto = -1;
            return (uint)Error.NONE;
        }

        public uint Capture(out Type.HFIR fir, int timeout, Type.WINDOW_OPTION janela)
        {
            fir = null;
            if (dispositivoAberto < 0)
                return (uint)Error.DEVICE_NOT_OPENED;
            string dedo = Environment.GetEnvironmentVariable("UCBIOBSP_DEDO");
            if (string.IsNullOrEmpty(dedo) || !File.Exists(dedo))
                return (uint)Error.CAPTURE_FAILED;
            fir = new Type.HFIR(Type.Ajustar(File.ReadAllBytes(dedo)));
            return (uint)Error.NONE;
        }

        public uint GetTextFIRFromHandle(Type.HFIR fir, out Type.FIR_TEXTENCODE texto, bool wideChar)
        {
            texto = new Type.FIR_TEXTENCODE { IsWideChar = wideChar };
            if (fir == null)
                return (uint)Error.INVALID_HANDLE;
            texto.TextFIR = Convert.ToBase64String(fir.Template);
            return (uint)Error.NONE;
        }

        public class Export
        {
            public class TEMPLATE_DATA { public byte[] Data; }

            public class FINGER_INFO { public TEMPLATE_DATA[] Template; }

            public class EXPORT_DATA { public FINGER_INFO[] FingerInfo; }

            public Export(UCBioAPI api)
            {
            }

            public uint FIRToTemplate(Type.HFIR fir, out EXPORT_DATA dados, Type.TEMPLATE_TYPE tipo)
            {
                dados = null;
                if (fir == null)
                    return (uint)Error.INVALID_HANDLE;
                dados = new EXPORT_DATA { FingerInfo = new[] { new FINGER_INFO { Template = new[] { new TEMPLATE_DATA { Data = (byte[])fir.Template.Clone() } } } } };
                return (uint)Error.NONE;
            }

            public uint TemplateToFIR(byte[] template, Type.TEMPLATE_TYPE tipo, Type.FIR_PURPOSE proposito, out Type.HFIR fir)
            {
                fir = null;
                if (template == null)
                    return (uint)Error.INVALID_POINTER;
                fir = new Type.HFIR(Type.Ajustar(template));
                return (uint)Error.NONE;
            }
        }

        public class FastSearch
        {
            public struct FP_INFO { public uint ID; public byte FingerID; public byte SampleNumber; }

            public struct CALLBACK_PARAM_0 { public uint ID; }

            public delegate uint FASTSEARCH_CALLBACK(ref CALLBACK_PARAM_0 parametro, IntPtr usuario);

            public class CALLBACK_INFO_0 { public FASTSEARCH_CALLBACK CallBackFunction; }

            private readonly List<KeyValuePair<uint, byte[]>> banco = new List<KeyValuePair<uint, byte[]>>();

            public FastSearch(UCBioAPI api)
            {
            }

            public uint InitEngine()
            {
                return (uint)Error.NONE;
            }

            public uint TerminateEngine()
            {
                banco.Clear();
                return (uint)Error.NONE;
            }

            public uint ClearDB()
            {
                banco.Clear();
                return (uint)Error.NONE;
            }

            /// <summary>Adds the FIR under id; one id may hold several fingers.</summary>
            public uint AddFIR(Type.FIR_TEXTENCODE texto, uint id, out FP_INFO[] info)
            {
                info = null;
                byte[] template;
                try
                {
                    template = Convert.FromBase64String(texto.TextFIR);
                }
                catch (FormatException)
                {
                    return (uint)Error.INVALID_POINTER;
                }
                banco.Add(new KeyValuePair<uint, byte[]>(id, template));
                info = new[] { new FP_INFO { ID = id, FingerID = (byte)banco.Count(p => p.Key == id) } };
                return (uint)Error.NONE;
            }

            public uint Identify(Type.HFIR fir, int nivelSeguranca, out FP_INFO info, CALLBACK_INFO_0 callback)
            {
                info = new FP_INFO();
                if (fir == null)
                    return (uint)Error.INVALID_HANDLE;
                foreach (KeyValuePair<uint, byte[]> par in banco)
                {
                    CALLBACK_PARAM_0 parametro = new CALLBACK_PARAM_0 { ID = par.Key };
                    if (callback != null && callback.CallBackFunction != null)
                        callback.CallBackFunction(ref parametro, IntPtr.Zero);
                    if (par.Value.SequenceEqual(fir.Template))
                    {
                        info.ID = par.Key;
                        return (uint)Error.NONE;
                    }
                }
                return (uint)Error.FASTSEARCH_NOT_FOUND;
            }
        }
    }
}
