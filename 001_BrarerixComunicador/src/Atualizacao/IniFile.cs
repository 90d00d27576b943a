using System;
using System.Collections.Generic;
using System.IO;

namespace Brarerix.Comunicador
{
    /// <summary>
    /// Reads an .ini file: [sections] of key=value lines; names are not case-sensitive and ';'
    /// starts a comment line.
    /// </summary>
    class IniFile
    {
        private readonly Dictionary<string, Dictionary<string, string>> secoes =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        internal IniFile(string arquivo)
        {
            Dictionary<string, string> secao = null;
            foreach (string texto in File.ReadAllLines(arquivo))
            {
                string linha = texto.Trim();
                if (linha.Length == 0 || linha.StartsWith(";"))
                    continue;
                if (linha.StartsWith("[") && linha.EndsWith("]"))
                {
                    string nome = linha.Substring(1, linha.Length - 2).Trim();
                    if (!secoes.TryGetValue(nome, out secao))
                        secoes[nome] = secao = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    continue;
                }
                int igual = linha.IndexOf('=');
                if (secao != null && igual > 0)
                    secao[linha.Substring(0, igual).Trim()] = linha.Substring(igual + 1).Trim();
            }
        }

        /// <summary>The keys of a section in file order; empty when the section is missing.</summary>
        internal ICollection<string> Chaves(string secao)
        {
            Dictionary<string, string> valores;
            return secoes.TryGetValue(secao, out valores) ? valores.Keys : (ICollection<string>)new string[0];
        }

        /// <summary>The value of a key, or padrao when the section or key is missing.</summary>
        internal string LerValor(string secao, string chave, string padrao = null)
        {
            Dictionary<string, string> valores;
            string valor;
            return secoes.TryGetValue(secao, out valores) && valores.TryGetValue(chave, out valor) ? valor : padrao;
        }
    }
}
