// Stand-in for the host program's library Funcoes: its configurator, read from configurador.txt
// in the current folder, one "cpfCnpj;chave;valor" a line.
using System;
using System.IO;

namespace Funcoes
{
    public static class FunGenericas
    {
        public static String BuscaComplementosConfigurador(String cpfCnpj, String chave)
        {
            if (!File.Exists("configurador.txt")) return "";
            foreach (String linha in File.ReadAllLines("configurador.txt"))
            {
                String[] campos = linha.Split(new char[] { ';' }, 3);
                if (campos.Length == 3 && campos[0].Trim() == cpfCnpj && campos[1].Trim() == chave) return campos[2].Trim();
            }
            return "";
        }
    }
}
