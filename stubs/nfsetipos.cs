// Stand-in for the host program's library nfsetipos: the NFS-e types that the plug-in reads.
using System;
using System.Xml.Serialization;

namespace nfsetipos
{
    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public class tcLoteRps
    {
        public int QuantidadeRps;
        [XmlArrayItem("Rps")]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public int OptanteSimplesNacional;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao;
    }

    public class tcIdentificacaoRps
    {
        public String Numero;
        public String Serie;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public String InscricaoMunicipal;
    }

    public class tcCpfCnpj
    {
        [XmlElement("Cnpj", typeof(String))]
        [XmlElement("Cpf", typeof(String))]
        [XmlChoiceIdentifier("ItemElementName")]
        public String Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    public enum ItemChoiceType
    {
        [XmlEnum("Cnpj")] CNPJ,
        [XmlEnum("Cpf")] CPF
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public int IssRetido;
        public String ItemListaServico;
        public String CodigoCnae;
        public String Discriminacao;
        public int CodigoMunicipio;
        public int ExigibilidadeISS;
    }

    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        public decimal ValorPis;
        public decimal ValorCofins;
        public decimal ValorInss;
        public decimal ValorIr;
        public decimal ValorCsll;
        public decimal OutrasRetencoes;
        public decimal ValorIss;
        public decimal Aliquota;
        public decimal DescontoIncondicionado;
        public decimal DescontoCondicionado;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public String InscricaoMunicipal;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public String RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcEndereco
    {
        public String Endereco;
        public String Numero;
        public String Complemento;
        public String Bairro;
        public int CodigoMunicipio;
        public String Uf;
        public String Cep;
    }

    public class tcContato
    {
        public String Email;
    }
}
