/*
 * Holds the shared state for an hourly telemetry report service: repositories for telemetry rows,
 * alarm rows and lookup tables, a filter object, and public settings for paging, ordering and
 * report mode. The class is partial, so its other parts can use every field and property declared
 * here. The nine constructors each fill a different subset of the repository fields from their
 * parameters. Any field a constructor does not take stays null, so which repositories an instance
 * can use depends on the constructor that built it.
 */
using Dapper;
using System.Web;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHoraService : Services
    {
        /// <summary>
        /// These eight telemetry repositories come in two groups of four, one starting Hro and one
        /// starting Ro, each with a1, a2 and m variants. Some constructors fill only the Hro group.
        /// </summary>
        private IRepository<TelemetriaHro> telemetriaHro;
        private IRepository<TelemetriaHroa1> telemetriaHroa1;
        private IRepository<TelemetriaHroa2> telemetriaHroa2;
        private IRepository<TelemetriaHrom> telemetriaHrom;
        private IRepository<TelemetriaRo> telemetriaRo;
        private IRepository<TelemetriaRoa1> telemetriaRoa1;
        private IRepository<TelemetriaRoa2> telemetriaRoa2;
        private IRepository<TelemetriaRom> telemetriaRom;
        /// <summary>
        /// The alarm repositories use the same eight names as the telemetry repositories above.
        /// Every constructor that takes any of them also takes the telemetry repositories of the
        /// same names.
        /// </summary>
        private IRepository<AlarmesHroTelemetria> alarmesHroTelemetria;
        private IRepository<AlarmesHroa1Telemetria> alarmesHroa1Telemetria;
        private IRepository<AlarmesHroa2Telemetria> alarmesHroa2Telemetria;
        private IRepository<AlarmesHromTelemetria> alarmesHromTelemetria;
        private IRepository<AlarmesRoTelemetria> alarmesRoTelemetria;
        private IRepository<AlarmesRoa1Telemetria> alarmesRoa1Telemetria;
        private IRepository<AlarmesRoa2Telemetria> alarmesRoa2Telemetria;
        private IRepository<AlarmesRomTelemetria> alarmesRomTelemetria;
        /// <summary>
        /// Lookup repositories. Only two constructors fill veiculos and agrupamento, and three fill
        /// motoristas.
        /// </summary>
        private IRepository<Veiculos> veiculos;
        private IRepository<Motoristas> motoristas;
        private IRepository<Agrupamento> agrupamento;
        private IRepository<DescricaoAlarmesOperacao> descricaoAlarmesOperacao;
        private IRepository<Operacoes> operacoes;
        private IRepository<ConfiguracoesTelemetria> configuracoesTelemetria;
        private IRepository<VinculacoesRegistros> vinculacoesRegistros;
        private IRepository<OperacoesVinculacoesTabelas> operacoesVinculacoesTabelas;
        /// <summary>
        /// Every constructor except the parameterless one assigns this filter, so it is null only
        /// on an instance built with no arguments.
        /// </summary>
        private IFiltro _filtro;

        /// <summary>
        /// Private, so only the parts of this partial class can read or set it. Like any int it
        /// starts at 0 until something assigns it.
        /// </summary>
        private int totalWidth { get; set; }

        /// <summary>
        /// Nullable, so a missing page (null) can be told apart from an explicit page number such
        /// as 0.
        /// </summary>
        public int? page { get; set; }
        /// <summary>
        /// These three flags default to false until a caller sets them.
        /// </summary>
        public bool ranking_sintetico { get; set; }
        public bool pontos { get; set; }
        public bool agrupado { get; set; }

        /// <summary>
        /// Short string codes for the four grouping types. They are compile-time constants, so
        /// their values are copied into any code that references them, and changing them needs a
        /// rebuild of that code.
        /// </summary>
        public const string TIPO_VEICULO = "vei";
        public const string TIPO_MOTORISTA = "mot";
        public const string TIPO_AGRUPAMENTO1 = "ag1";
        public const string TIPO_AGRUPAMENTO2 = "ag2";

        /// <summary>
        /// Integer codes 1 to 4, declared in the same order as the string codes above (TIPO_VEICULO
        /// beside TIPO_INT_VEICULO = 1, and so on).
        /// </summary>
        public const int TIPO_INT_VEICULO = 1;
        public const int TIPO_INT_MOTORISTA = 2;
        public const int TIPO_INT_AGRUPAMENTO1 = 3;
        public const int TIPO_INT_AGRUPAMENTO2 = 4;

        /// <summary>
        /// Report mode names. Comparisons against them are case-sensitive unless the comparing code
        /// says otherwise.
        /// </summary>
        public const string TIPO_RELATORIO_ANALITICO = "analitico";
        public const string TIPO_RELATORIO_SINTETICO = "sintetico";
        public const string TIPO_RELATORIO_RANKING = "ranking";
        /// <summary>
        /// Null until a caller assigns it, so code reading it must allow for null.
        /// </summary>
        public string Requisicao { get; set; }
        public bool orderType { get; set; }
        /// <summary>
        /// Nullable, so "no ordering column chosen" is null rather than 0. orderType on the line
        /// above defaults to false.
        /// </summary>
        public int? orderBy { get; set; }

        /// <summary>
        /// Leaves every repository and _filtro null. Any method that touches them on such an
        /// instance will fail with a NullReferenceException.
        /// </summary>
        public TelemetriaPorHoraService()
        {
        }

        /// <summary>
        /// This overload and the next both take one repository plus a filter. C# tells them apart
        /// by the repository's generic type argument.
        /// </summary>
        public TelemetriaPorHoraService(IRepository<Operacoes> operacoes, IFiltro filtro)
        {
            this.operacoes = operacoes;
            _filtro = filtro;
        }

        /// <summary>
        /// Fills only vinculacoesRegistros and the filter. The telemetry, alarm and other lookup
        /// repositories stay null.
        /// </summary>
        public TelemetriaPorHoraService(IRepository<VinculacoesRegistros> vinculacoesRegistros, IFiltro filtro)
        {
            this.vinculacoesRegistros = vinculacoesRegistros;
            _filtro = filtro;
        }

        /// <summary>
        /// Takes the four Hro-group telemetry repositories plus motoristas and
        /// vinculacoesRegistros. The Ro group, all alarm repositories and the other lookups stay
        /// null.
        /// </summary>
        public TelemetriaPorHoraService(IRepository<TelemetriaHro> telemetriaHro,
            IRepository<TelemetriaHroa1> telemetriaHroa1,
            IRepository<TelemetriaHroa2> telemetriaHroa2,
            IRepository<TelemetriaHrom> telemetriaHrom,
            IRepository<VinculacoesRegistros> vinculacoesRegistros,
            IRepository<Motoristas> motoristas,
            IFiltro filtro)
        {
            this.telemetriaHro = telemetriaHro;
            this.telemetriaHroa1 = telemetriaHroa1;
            this.telemetriaHroa2 = telemetriaHroa2;
            this.telemetriaHrom = telemetriaHrom;
            this.motoristas = motoristas;
            this.vinculacoesRegistros = vinculacoesRegistros;
            _filtro = filtro;
        }

        /// <summary>
        /// Pairs each Hro-group telemetry repository with its matching alarm repository and adds
        /// operacoesVinculacoesTabelas. Nothing in the Ro group is filled.
        /// </summary>
        public TelemetriaPorHoraService(IRepository<TelemetriaHro> telemetriaHro,
            IRepository<TelemetriaHroa1> telemetriaHroa1,
            IRepository<TelemetriaHroa2> telemetriaHroa2,
            IRepository<TelemetriaHrom> telemetriaHrom,
            IRepository<AlarmesHroTelemetria> alarmesHroTelemetria,
            IRepository<AlarmesHroa1Telemetria> alarmesHroa1Telemetria,
            IRepository<AlarmesHroa2Telemetria> alarmesHroa2Telemetria,
            IRepository<AlarmesHromTelemetria> alarmesHromTelemetria,
            IRepository<OperacoesVinculacoesTabelas> operacoesVinculacoesTabelas,
            IFiltro filtro)
        {
            this.telemetriaHro = telemetriaHro;
            this.telemetriaHroa1 = telemetriaHroa1;
            this.telemetriaHroa2 = telemetriaHroa2;
            this.telemetriaHrom = telemetriaHrom;
            this.alarmesHroTelemetria = alarmesHroTelemetria;
            this.alarmesHroa1Telemetria = alarmesHroa1Telemetria;
            this.alarmesHroa2Telemetria = alarmesHroa2Telemetria;
            this.alarmesHromTelemetria = alarmesHromTelemetria;
            this.operacoesVinculacoesTabelas = operacoesVinculacoesTabelas;
            _filtro = filtro;
        }

        /// <summary>
        /// Fills all eight telemetry and all eight alarm repositories plus
        /// operacoesVinculacoesTabelas. veiculos, motoristas, agrupamento, operacoes and
        /// descricaoAlarmesOperacao stay null.
        /// </summary>
        public TelemetriaPorHoraService(IRepository<TelemetriaHro> telemetriaHro,
            IRepository<TelemetriaHroa1> telemetriaHroa1,
            IRepository<TelemetriaHroa2> telemetriaHroa2,
            IRepository<TelemetriaHrom> telemetriaHrom,
            IRepository<TelemetriaRo> telemetriaRo,
            IRepository<TelemetriaRoa1> telemetriaRoa1,
            IRepository<TelemetriaRoa2> telemetriaRoa2,
            IRepository<TelemetriaRom> telemetriaRom,
            IRepository<AlarmesHroTelemetria> alarmesHroTelemetria,
            IRepository<AlarmesHroa1Telemetria> alarmesHroa1Telemetria,
            IRepository<AlarmesHroa2Telemetria> alarmesHroa2Telemetria,
            IRepository<AlarmesHromTelemetria> alarmesHromTelemetria,
            IRepository<AlarmesRoTelemetria> alarmesRoTelemetria,
            IRepository<AlarmesRoa1Telemetria> alarmesRoa1Telemetria,
            IRepository<AlarmesRoa2Telemetria> alarmesRoa2Telemetria,
            IRepository<AlarmesRomTelemetria> alarmesRomTelemetria,
            IRepository<OperacoesVinculacoesTabelas> operacoesVinculacoesTabelas,
            IFiltro filtro)
        {
            this.telemetriaHro = telemetriaHro;
            this.telemetriaHroa1 = telemetriaHroa1;
            this.telemetriaHroa2 = telemetriaHroa2;
            this.telemetriaHrom = telemetriaHrom;
            this.telemetriaRo = telemetriaRo;
            this.telemetriaRoa1 = telemetriaRoa1;
            this.telemetriaRoa2 = telemetriaRoa2;
            this.telemetriaRom = telemetriaRom;
            this.alarmesHroTelemetria = alarmesHroTelemetria;
            this.alarmesHroa1Telemetria = alarmesHroa1Telemetria;
            this.alarmesHroa2Telemetria = alarmesHroa2Telemetria;
            this.alarmesHromTelemetria = alarmesHromTelemetria;
            this.alarmesRoTelemetria = alarmesRoTelemetria;
            this.alarmesRoa1Telemetria = alarmesRoa1Telemetria;
            this.alarmesRoa2Telemetria = alarmesRoa2Telemetria;
            this.alarmesRomTelemetria = alarmesRomTelemetria;
            this.operacoesVinculacoesTabelas = operacoesVinculacoesTabelas;
            _filtro = filtro;
        }

        /// <summary>
        /// The widest overload. It assigns every repository field except configuracoesTelemetria
        /// and vinculacoesRegistros, so an instance built this way still has those two null.
        /// </summary>
        public TelemetriaPorHoraService(IRepository<TelemetriaHro> telemetriaHro,
            IRepository<TelemetriaHroa1> telemetriaHroa1,
            IRepository<TelemetriaHroa2> telemetriaHroa2,
            IRepository<TelemetriaHrom> telemetriaHrom,
            IRepository<TelemetriaRo> telemetriaRo,
            IRepository<TelemetriaRoa1> telemetriaRoa1,
            IRepository<TelemetriaRoa2> telemetriaRoa2,
            IRepository<TelemetriaRom> telemetriaRom,
            IRepository<AlarmesHroTelemetria> alarmesHroTelemetria,
            IRepository<AlarmesHroa1Telemetria> alarmesHroa1Telemetria,
            IRepository<AlarmesHroa2Telemetria> alarmesHroa2Telemetria,
            IRepository<AlarmesHromTelemetria> alarmesHromTelemetria,
            IRepository<AlarmesRoTelemetria> alarmesRoTelemetria,
            IRepository<AlarmesRoa1Telemetria> alarmesRoa1Telemetria,
            IRepository<AlarmesRoa2Telemetria> alarmesRoa2Telemetria,
            IRepository<AlarmesRomTelemetria> alarmesRomTelemetria,
            IRepository<OperacoesVinculacoesTabelas> operacoesVinculacoesTabelas,
            IRepository<Operacoes> operacoes, 
            IRepository<Veiculos> veiculos,
            IRepository<Motoristas> motoristas,
            IRepository<Agrupamento> agrupamento,
            IRepository<DescricaoAlarmesOperacao> descricaoAlarmesOperacao,
            IFiltro filtro)
        {
            // The assignment order does not match the parameter order (operacoes comes fourth from
            // last in the parameters but is assigned near the end). Each field still gets its own
            // same-named parameter, because the this-qualified names resolve by name, not
            // position.
            this.telemetriaHro = telemetriaHro;
            this.telemetriaHroa1 = telemetriaHroa1;
            this.telemetriaHroa2 = telemetriaHroa2;
            this.telemetriaHrom = telemetriaHrom;
            this.telemetriaRo = telemetriaRo;
            this.telemetriaRoa1 = telemetriaRoa1;
            this.telemetriaRoa2 = telemetriaRoa2;
            this.telemetriaRom = telemetriaRom;
            this.alarmesHroTelemetria = alarmesHroTelemetria;
            this.alarmesHroa1Telemetria = alarmesHroa1Telemetria;
            this.alarmesHroa2Telemetria = alarmesHroa2Telemetria;
            this.alarmesHromTelemetria = alarmesHromTelemetria;
            this.alarmesRoTelemetria = alarmesRoTelemetria;
            this.alarmesRoa1Telemetria = alarmesRoa1Telemetria;
            this.alarmesRoa2Telemetria = alarmesRoa2Telemetria;
            this.alarmesRomTelemetria = alarmesRomTelemetria;
            this.veiculos = veiculos;
            this.motoristas = motoristas;
            this.agrupamento = agrupamento;
            this.descricaoAlarmesOperacao = descricaoAlarmesOperacao;
            this.operacoes = operacoes;
            this.operacoesVinculacoesTabelas = operacoesVinculacoesTabelas;
            _filtro = filtro;
        }

        /// <summary>
        /// Here operacoes comes before telemetriaHro in the parameter list. It is the only
        /// constructor that assigns configuracoesTelemetria, and it takes just one telemetry
        /// repository, Hro.
        /// </summary>
        public TelemetriaPorHoraService(IRepository<Operacoes> operacoes, IRepository<TelemetriaHro> telemetriaHro, IRepository<ConfiguracoesTelemetria> configuracoesTelemetria, IFiltro filtro)
        {
            this.telemetriaHro = telemetriaHro;
            this.operacoes = operacoes;
            this.configuracoesTelemetria = configuracoesTelemetria;
            _filtro = filtro;
        }

        /// <summary>
        /// Takes only the four Hro-group telemetry repositories and the filter. No alarm or lookup
        /// repository is available on such an instance.
        /// </summary>
        public TelemetriaPorHoraService(
            IRepository<TelemetriaHro> telemetriaHro,
            IRepository<TelemetriaHroa1> telemetriaHroa1,
            IRepository<TelemetriaHroa2> telemetriaHroa2,
            IRepository<TelemetriaHrom> telemetriaHrom,
            IFiltro filtro
        )
        {
            this.telemetriaHro = telemetriaHro;
            this.telemetriaHroa1 = telemetriaHroa1;
            this.telemetriaHroa2 = telemetriaHroa2;
            this.telemetriaHrom = telemetriaHrom;
            _filtro = filtro;
        }

        /// <summary>
        /// Adds the veiculos, motoristas and agrupamento lookups to the Hro-group telemetry
        /// repositories. Operacoes, the alarm repositories and the Ro group stay null.
        /// </summary>
        public TelemetriaPorHoraService(
            IRepository<TelemetriaHro> telemetriaHro,
            IRepository<TelemetriaHroa1> telemetriaHroa1,
            IRepository<TelemetriaHroa2> telemetriaHroa2,
            IRepository<TelemetriaHrom> telemetriaHrom,
            IRepository<Veiculos> veiculos,
            IRepository<Motoristas> motoristas,
            IRepository<Agrupamento> agrupamento,
            IFiltro filtro)
        {
            this.telemetriaHro = telemetriaHro;
            this.telemetriaHroa1 = telemetriaHroa1;
            this.telemetriaHroa2 = telemetriaHroa2;
            this.telemetriaHrom = telemetriaHrom;
            this.veiculos = veiculos;
            this.motoristas = motoristas;
            this.agrupamento = agrupamento;
            _filtro = filtro;
        }
    }
}
