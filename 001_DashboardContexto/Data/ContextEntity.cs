/*
 * Maps the dashboard's vehicle, telemetry, alarm, collection-sector, line, task and staff tables
 * into one Entity Framework 6 context. Callers query and save through the DbSet properties. The
 * database connection comes either from a named entry in configuration or from a string the caller
 * supplies. The database initializer is switched off, so the existing schema must already match
 * the model. Model configuration declares a few required foreign keys and turns off cascade delete
 * on each of them.
 */
using Dashboard.Contexto.Models;
using System.Data.Entity;

namespace Dashboard.Contexto.Data
{
    public class ContextEntity : DbContext
    {
        /// <summary>
        /// Passes the name "ConnectionEntity" to the other constructor. EF6 uses the
        /// connectionStrings entry with that name if one exists, and otherwise treats the name as a
        /// database name by convention.
        /// </summary>
        public ContextEntity()
            : this("ConnectionEntity")
        {
        }

        /// <summary>
        /// The argument may be a connection-string name or a full connection string, since it is
        /// handed unchanged to the DbContext base constructor.
        /// </summary>
        public ContextEntity(string connectionString)
            : base(connectionString)
        {
            // A null initializer stops EF from creating the database or checking the model against
            // it. The setting is global for this context type, so repeating it on every
            // construction has no extra effect.
            Database.SetInitializer<ContextEntity>(null);
        }

        /// <summary>
        /// EF calls this once per context type per application domain and caches the resulting
        /// model. Edits here take effect only when the application restarts.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // PontosParada has two required relationships, one through codigo_cliente_referencia
            // and one through codigo_cliente_referencia_perto. Pairing each with its own
            // collection keeps EF from merging them or pointing both at one inverse.
            modelBuilder.Entity<PontosParada>().HasRequired(m => m.Referencia).WithMany(t => t.PontosParadas).HasForeignKey(m => m.codigo_cliente_referencia).WillCascadeOnDelete(false);
            // With cascade off on both keys, SQL Server does not see two cascade paths into
            // PontosParada. Deleting a referenced row is refused while any stop still points at it
            // through either key.
            modelBuilder.Entity<PontosParada>().HasRequired(m => m.ReferenciaProxima).WithMany(t => t.PontosParadasProximas).HasForeignKey(m => m.codigo_cliente_referencia_perto).WillCascadeOnDelete(false);
            // Deleting a vehicle that still has horimeter rows fails in the database, because no
            // cascade is generated.
            modelBuilder.Entity<VeiculosHorimetro>().HasRequired(m => m.Veiculos).WithMany(t => t.VeiculosHorimetro).HasForeignKey(m => m.codigoveiculo).WillCascadeOnDelete(false);
            // Same rule for daily distance rows: they keep their vehicle until they are removed
            // explicitly, which must happen before the vehicle is deleted.
            modelBuilder.Entity<DistanciaPercorridaDiaVeiculo>().HasRequired(m => m.Veiculos).WithMany(t => t.DistanciaPercorridaDiaVeiculo).HasForeignKey(m => m.codigoveiculo).WillCascadeOnDelete(false);
            // CODIGO_SETOR is required, so saving a ViagemColetaOcupacao without a valid sector
            // key fails at SaveChanges, and deleting a sector with trips is refused.
            modelBuilder.Entity<ViagemColetaOcupacao>().HasRequired(m => m.SETOR).WithMany(t => t.ViagensColetaOcupacao).HasForeignKey(m => m.CODIGO_SETOR).WillCascadeOnDelete(false);
        }

        #region Propriedades

        /// <summary>
        /// DbContext initializes every DbSet property here on construction and adds its entity type
        /// to the model. A new table needs a property here to be queried through this context.
        /// </summary>
        public DbSet<PontosParada> PontosParadas { get; set; }
        public DbSet<ApcEventos> ApcEventos { get; set; }
        public DbSet<ApcEventosInfDin> ApcEventosInfDins { get; set; }
        public DbSet<Veiculos> Veiculos { get; set; }
        public DbSet<VinculacaoUsuarioGiseyes> VinculacoesUsuarioGiseyes { get; set; }
        public DbSet<TfsProjetos> TfsProjetos { get; set; }
        public DbSet<TfsPessoas> TfsPessoas { get; set; }
        public DbSet<TfsNiveisTarefa> TfsNiveisTarefas { get; set; }
        public DbSet<TfsSprint> TfsSprints { get; set; }
        public DbSet<TfsPessoaSprint> TfsPessoaSprints { get; set; }
        public DbSet<TfsWorkitem> TfsWorkitems { get; set; }
        public DbSet<Motoristas> Motoristas { get; set; }
        public DbSet<Operacoes> Operacoes { get; set; }
        public DbSet<Setores> Setores { get; set; }
        public DbSet<SetoresRealizados> SetoresRealizados { get; set; }
        public DbSet<TabelasRepositorio> TabelasRepositorio { get; set; }
        public DbSet<VeiculosFatorCalibragem> VeiculosFatorCalibragem { get; set; }
        public DbSet<SetoresAtivos> SetoresAtivos { get; set; }
        public DbSet<Demandas> Demandas { get; set; }
        public DbSet<DemandasApontamentos> DemandasApontamentos { get; set; }
        public DbSet<DemandasApontamentosFotos> DemandasApontamentosFotos { get; set; }
        public DbSet<Tarefas> Tarefas { get; set; }
        public DbSet<TarefasApontamentos> TarefasApontamentos { get; set; }
        public DbSet<SelverenBairros> SelverenBairros { get; set; }
        public DbSet<SelverenEquipes> SelverenEquipes { get; set; }
        public DbSet<SelverenMacroSetores> SelverenMacroSetores { get; set; }
        public DbSet<SelverenRegioes> SelverenRegioes { get; set; }
        public DbSet<SelverenSetores> SelverenSetores { get; set; }
        public DbSet<SelverenSubTipoServico> SelverenSubTipoServico { get; set; }
        public DbSet<SelverenTipoServico> SelverenTipoServico { get; set; }
        public DbSet<Fiscais> Fiscais { get; set; }
        public DbSet<Referencias> Referencias { get; set; }
        public DbSet<VeiculosUltimaParada> VeiculosUltimaParada { get; set; }
        public DbSet<Coletores> Coletores { get; set; }
        public DbSet<RequisicoesGeocodeDiarias> RequisicoesGeocodeDiarias { get; set; }
        public DbSet<ResumoMensalIndicadoresColeta> ResumoMensalIndicadoresColeta { get; set; }
        public DbSet<LinhasTabelas> LinhasTabelas { get; set; }
        public DbSet<LinhasTerminais> LinhasTerminais { get; set; }
        public DbSet<TipoAgrupamento> TipoAgrupamentos { get; set; }
        public DbSet<DescricaoAlarmesOperacao> DescricaoAlarmesOperacoes { get; set; }
        public DbSet<AlarmesPesoVigente> AlarmesPesoVigentes { get; set; }
        public DbSet<AlarmesHroa1Telemetria> AlarmesHroa1Telemetrias { get; set; }
        public DbSet<AlarmesHroa2Telemetria> AlarmesHroa2Telemetrias { get; set; }
        public DbSet<AlarmesHromTelemetria> AlarmesHromTelemetrias { get; set; }
        public DbSet<AlarmesHroTelemetria> AlarmesHroTelemetrias { get; set; }
        public DbSet<AlarmesRoa1Telemetria> AlarmesRoa1Telemetrias { get; set; }
        public DbSet<AlarmesRoa2Telemetria> AlarmesRoa2Telemetrias { get; set; }
        public DbSet<AlarmesRomTelemetria> AlarmesRomTelemetria { get; set; }
        public DbSet<AlarmesRoTelemetria> AlarmesRoTelemetrias { get; set; }
        public DbSet<TelemetriaHro> TelemetriaHro { get; set; }
        public DbSet<TelemetriaHroa1> TelemetriaHroa1s { get; set; }
        public DbSet<TelemetriaHroa2> TelemetriaHroa2s { get; set; }
        public DbSet<TelemetriaHrom> TelemetriaHroms { get; set; }
        public DbSet<TelemetriaRo> TelemetriaRos { get; set; }
        public DbSet<TelemetriaRoa1> TelemetriaRoa1s { get; set; }
        public DbSet<TelemetriaRoa2> TelemetriaRoa2s { get; set; }
        public DbSet<TelemetriaRom> TelemetriaRoms { get; set; }
        public DbSet<VinculacoesTabelas> VinculacoesTabelas { get; set; }
        public DbSet<OperacoesVinculacoesTabelas> OperacoesVinculacoesTabelas { get; set; }
        public DbSet<Agrupamento> Agrupamentos { get; set; }
        public DbSet<VinculacoesRegistros> VinculacoesRegistros { get; set; }
        /// <summary>
        /// This entity and the next take part in the required, non-cascading vehicle relationships
        /// configured in OnModelCreating.
        /// </summary>
        public DbSet<VeiculosHorimetro> VeiculosHorimetro { get; set; }
        public DbSet<DistanciaPercorridaDiaVeiculo> DistanciaPercorridaDiaVeiculo { get; set; }
        public DbSet<GruposControleVeiculos> GruposControleVeiculos { get; set; }
        public DbSet<Visitas> Visitas { get; set; }
        public DbSet<LinhasTerminaisOriginais> LinhasTerminaisOriginais { get; set; }
        public DbSet<LinhasTabelasOriginais> LinhasTabelasOriginais { get; set; }
        public DbSet<LoginMotoristas> LoginMotoristas { get; set; }
        public DbSet<Configuracoes> Configuracoes { get; set; }
        public DbSet<ConfiguracoesTelemetria> ConfiguracoesTelemetria { get; set; }
        public DbSet<GCEPTPeriodos> GCEPTPeriodos { get; set; }
        public DbSet<GCEPTParticipantes> GCEPTParticipantes { get; set; }
        public DbSet<GCEPTCriterioDesempate> GCEPTCriterioDesempate { get; set; }
        public DbSet<LinhasTabelasVeiculos> LinhasTabelasVeiculos { get; set; }
        public DbSet<LinhasMotoristas> LinhasMotoristas { get; set; }
        public DbSet<VeiculosParametros> VeiculosParametros { get; set; }
        public DbSet<LinhasEnlaces> LinhasEnlaces { get; set; }
        public DbSet<Empresas> Empresas { get; set; }
        public DbSet<AlarmesOperacao> AlarmesOperacao { get; set; }
        public DbSet<AlarmesJustificativas> AlarmesJustificativas { get; set; }
        public DbSet<TratamentoAlarmeOperacao> TratamentoAlarmeOperacao { get; set; }
        public DbSet<ConfiguracaoMineracao> ConfiguracaoMineracao { get; set; }
        /// <summary>
        /// Trips in this set must reference an existing sector, per the relationship configured in
        /// OnModelCreating.
        /// </summary>
        public DbSet<ViagemColetaOcupacao> ViagemColetaOcupacao { get; set; }
        #endregion
    }
}
