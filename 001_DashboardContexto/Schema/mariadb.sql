-- MariaDB schema of the customer's MySQL database as RelatorioIntegracao reads it (Dashboard.Contexto, 001).
-- Plain form, idempotent (CREATE TABLE IF NOT EXISTS): load with
--   mysql --protocol=socket dashboard < 001_DashboardContexto/Schema/mariadb.sql      (run/databases.sh does)
--
-- Part 1: one table per entity of Dashboard.Contexto.Data.ContextEntity (each DbSet<T>, plus the entity types EF reaches
--   through their navigation properties: AlarmesIdentificadores, TarefasApontamentosFotos, Usuarios), named as the entity
--   attributes map them ([Table], [Column], [Key] + [Column(Order)]); every entity carries [Table]. Types from the CLR types:
--   int INT, string VARCHAR(255) (TEXT for long free text), DateTime DATETIME, decimal DECIMAL(18,4), double DOUBLE,
--   float FLOAT, bool TINYINT(1), TimeSpan TIME; Nullable<T>/string NULL, other value types NOT NULL.
--   AUTO_INCREMENT where EF treats the key as identity (single integer key that is not also a foreign key).
--   Foreign keys: the 5 relations of ContextEntity.OnModelCreating, the [ForeignKey] attributes and the relations EF infers
--   from navigation properties, ON DELETE CASCADE where EF's model cascades (required relations, except the 5 of OnModelCreating).
-- Part 2: columns and tables that 002's services read only through Database.SqlQuery ("SELECT ..."): extra NULL columns on
--   entity tables (setores, setores_realizados, linhas_terminais, visitas) and the indexes named by USE INDEX, then the
--   tables no entity maps. Types from the DTOs the rows map into. Reports add to this file where they find more.

SET FOREIGN_KEY_CHECKS = 0;

-- ============================ Part 1: entities of ContextEntity ============================

-- PontosParada (001_DashboardContexto/src/Dashboard.Contexto/Models/PontosParada.cs)
CREATE TABLE IF NOT EXISTS `pontos_parada` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigo_veiculo` INT NOT NULL,
  `codigoempresa` INT NULL,
  `descricao_veiculo` VARCHAR(255) NULL,
  `placa` VARCHAR(255) NULL,
  `chassi` VARCHAR(255) NULL,
  `motorista` VARCHAR(255) NULL,
  `chegada` DATETIME NOT NULL,
  `saida` DATETIME NULL,
  `operacao` VARCHAR(255) NULL,
  `grupo_controle` VARCHAR(255) NULL,
  `latitude` INT NOT NULL,
  `longitude` INT NOT NULL,
  `codigo_cliente_referencia` INT NULL,
  `nome_cliente_referencia` VARCHAR(255) NULL,
  `codigo_cliente_referencia_perto` INT NULL,
  `nome_cliente_referencia_perto` VARCHAR(255) NULL,
  `distancia_cliente_referencia_perto` DECIMAL(18,4) NULL,
  `endereco` VARCHAR(255) NULL,
  `numero` INT NULL,
  `bairro` VARCHAR(255) NULL,
  `cidade` VARCHAR(255) NULL,
  `uf` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_pontos_parada_codigo_cliente_referencia` FOREIGN KEY (`codigo_cliente_referencia`) REFERENCES `referencias` (`codigo`),
  CONSTRAINT `fk_pontos_parada_codigo_cliente_referencia_perto` FOREIGN KEY (`codigo_cliente_referencia_perto`) REFERENCES `referencias` (`codigo`),
  CONSTRAINT `fk_pontos_parada_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ApcEventos (001_DashboardContexto/src/Dashboard.Contexto/Models/ApcEventos.cs)
CREATE TABLE IF NOT EXISTS `apc_eventos` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigoveiculo` INT NOT NULL,
  `datahora` DATETIME NOT NULL,
  `latitude` INT NOT NULL,
  `longitude` INT NOT NULL,
  `motorista` VARCHAR(255) NULL,
  `hodometro` INT NOT NULL,
  `horimetro` INT NOT NULL,
  `totalpessoas` INT NOT NULL,
  `identificador_terminal` VARCHAR(255) NULL,
  `terminal` VARCHAR(255) NULL,
  `endereco` VARCHAR(255) NULL,
  `numero` INT NULL,
  `bairro` VARCHAR(255) NULL,
  `cidade` VARCHAR(255) NULL,
  `uf` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_apc_eventos_codigoveiculo` FOREIGN KEY (`codigoveiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ApcEventosInfDin (001_DashboardContexto/src/Dashboard.Contexto/Models/ApcEventosInfDin.cs)
CREATE TABLE IF NOT EXISTS `apc_eventos_inf_din` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigo_apc_eventos` INT NOT NULL,
  `porta` VARCHAR(255) NULL,
  `qtdeentrada` INT NOT NULL,
  `qtdesaida` INT NOT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_apc_eventos_inf_din_codigo_apc_eventos` FOREIGN KEY (`codigo_apc_eventos`) REFERENCES `apc_eventos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Veiculos (001_DashboardContexto/src/SELVEREN/Dashboard.Contexto/Models/Veiculos.cs)
CREATE TABLE IF NOT EXISTS `veiculos` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `identificador` VARCHAR(255) NULL,
  `descricao` VARCHAR(255) NULL,
  `placa` VARCHAR(255) NULL,
  `chassi` VARCHAR(255) NULL,
  `apagado` VARCHAR(255) NULL,
  `tipo_veiculo` VARCHAR(255) NULL,
  `codigoempresa` INT NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- VinculacaoUsuarioGiseyes (001_DashboardContexto/src/SIGMA/Dashboard.Contexto/Models/VinculacaoUsuarioGiseyes.cs)
CREATE TABLE IF NOT EXISTS `vinculacao_usuarios_gis` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGO_USUARIO_GISEYES` INT NOT NULL,
  `CODIGO_USUARIO_DASHBOARD` INT NOT NULL,
  PRIMARY KEY (`CODIGO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TfsProjetos (001_DashboardContexto/src/Projetos-Nuget-Dashboard/DashboardContexto/Models/TfsProjetos.cs)
CREATE TABLE IF NOT EXISTS `tfs_projetos` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `nome` VARCHAR(255) NULL,
  `deletado` INT NOT NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TfsPessoas (001_DashboardContexto/src/Projetos-Nuget-Dashboard/DashboardContexto/Models/TfsPessoas.cs)
CREATE TABLE IF NOT EXISTS `tfs_pessoas` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `nome` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TfsNiveisTarefa (001_DashboardContexto/src/Projetos-Nuget-Dashboard/DashboardContexto/Models/TfsNiveisTarefa.cs)
CREATE TABLE IF NOT EXISTS `tfs_niveis_tarefa` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `nome` VARCHAR(255) NULL,
  `pontosminimo` DECIMAL(18,4) NOT NULL,
  `pontosmaximo` DECIMAL(18,4) NULL,
  `porcentagemperda` DECIMAL(18,4) NOT NULL,
  `codigoprojeto` INT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_tfs_niveis_tarefa_codigoprojeto` FOREIGN KEY (`codigoprojeto`) REFERENCES `tfs_projetos` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TfsSprint (001_DashboardContexto/src/Projetos-Nuget-Dashboard/DashboardContexto/Models/TfsSprint.cs)
CREATE TABLE IF NOT EXISTS `tfs_sprint` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigoprojeto` INT NOT NULL,
  `nome` VARCHAR(255) NULL,
  `datainicio` DATETIME NOT NULL,
  `datafim` DATETIME NOT NULL,
  `duracao` INT NOT NULL,
  `sprint_release` VARCHAR(255) NULL,
  `capacidadetotal` DECIMAL(18,4) NOT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_tfs_sprint_codigoprojeto` FOREIGN KEY (`codigoprojeto`) REFERENCES `tfs_projetos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TfsPessoaSprint (001_DashboardContexto/src/Projetos-Nuget-Dashboard/DashboardContexto/Models/TfsPessoaSprint.cs)
CREATE TABLE IF NOT EXISTS `tfs_pessoa_sprint` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigopessoa` INT NOT NULL,
  `codigosprint` INT NOT NULL,
  `capacidade` DECIMAL(18,4) NOT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_tfs_pessoa_sprint_codigopessoa` FOREIGN KEY (`codigopessoa`) REFERENCES `tfs_pessoas` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tfs_pessoa_sprint_codigosprint` FOREIGN KEY (`codigosprint`) REFERENCES `tfs_sprint` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TfsWorkitem (001_DashboardContexto/src/Projetos-Nuget-Dashboard/DashboardContexto/Models/TfsWorkitem.cs)
CREATE TABLE IF NOT EXISTS `tfs_workitem` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigosprint` INT NOT NULL,
  `codigopessoa` INT NULL,
  `titulo` VARCHAR(255) NULL,
  `descricao` TEXT NULL,
  `estimado` DECIMAL(18,4) NOT NULL,
  `codigonivel` INT NOT NULL,
  `devolvido` INT NOT NULL,
  `porcentagemperda` DECIMAL(18,4) NOT NULL,
  `pontosperdidos` DECIMAL(18,4) NULL,
  `pontosganhos` DECIMAL(18,4) NULL,
  `status` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_tfs_workitem_codigonivel` FOREIGN KEY (`codigonivel`) REFERENCES `tfs_niveis_tarefa` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tfs_workitem_codigopessoa` FOREIGN KEY (`codigopessoa`) REFERENCES `tfs_pessoas` (`codigo`),
  CONSTRAINT `fk_tfs_workitem_codigosprint` FOREIGN KEY (`codigosprint`) REFERENCES `tfs_sprint` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Motoristas (001_DashboardContexto/src/Dashboard.Contexto/Models/Motoristas.cs)
CREATE TABLE IF NOT EXISTS `motoristas` (
  `codigo` VARCHAR(255) NOT NULL,
  `codigoempresa` INT NOT NULL,
  `nome` VARCHAR(255) NULL,
  `matricula` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`, `codigoempresa`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Operacoes (001_DashboardContexto/src/Dashboard.Contexto/Models/Operacoes.cs)
CREATE TABLE IF NOT EXISTS `operacoes` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  `codigoempresa` INT NULL,
  `apagado` VARCHAR(255) NULL,
  `visivel` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Setores (001_DashboardContexto/src/Dashboard.Contexto/Models/Setores.cs)
CREATE TABLE IF NOT EXISTS `setores` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigoempresa` INT NULL,
  `descricao` VARCHAR(255) NULL,
  `apelido` VARCHAR(255) NULL,
  `macro_setor` VARCHAR(255) NULL,
  `tipo` VARCHAR(255) NULL,
  `apagado` VARCHAR(255) NULL,
  `verifica_inicio_operacao` VARCHAR(255) NULL,
  `horario_previsto_inicio` TIME NULL,
  `tempo_tolerancia_inicio` INT NULL,
  `verifica_fim_operacao` VARCHAR(255) NULL,
  `horario_previsto_fim` TIME NULL,
  `tempo_tolerancia_fim` INT NULL,
  `DIS_COLETA` INT NULL /* raw SQL: s.DIS_COLETA -> setoresRealizadosResumo.Dis_Coleta (int?, /1000f): ResumoColeta, ResumoMovimentacao, ResumoIndicadoresProdutividade */,
  `CODIGOMACROSETOR` INT NULL /* raw SQL: JOIN macrosetores ms ON ms.codigo = s.codigomacrosetor: RotasPlanejadasGeoCode */,
  `DOMINGO` INT NULL /* raw SQL: MAX(<dia da semana>) QTDE -> contestacaoDados.Qtde (int?): ContestacaoResumoAvaliacao */,
  `SEGUNDA` INT NULL,
  `TERCA` INT NULL,
  `QUARTA` INT NULL,
  `QUINTA` INT NULL,
  `SEXTA` INT NULL,
  `SABADO` INT NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- SetoresRealizados (001_DashboardContexto/src/Dashboard.Contexto/Models/SetoresRealizados.cs)
CREATE TABLE IF NOT EXISTS `setores_realizados` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigosetor` INT NULL,
  `codigooperacao` INT NULL,
  `codigoempresa` INT NULL,
  `agenda` VARCHAR(255) NULL,
  `codigoveiculo` INT NOT NULL,
  `controle` VARCHAR(255) NULL,
  `datahora_inicio` DATETIME NOT NULL,
  `datahora_fim` DATETIME NULL,
  `data_execucao` DATETIME NOT NULL,
  `status_abertura` INT NULL,
  `codigo_setores_cumprimento` INT NULL,
  `pacman_cumpridos` INT NULL,
  `pacman_total` INT NULL,
  `motorista` VARCHAR(255) NULL,
  `hodometro` INT NULL,
  `hodometro_fim` INT NULL,
  `horimetro` INT NULL,
  `horimetro_fim` INT NULL,
  `vei_hod_hodometro` INT NULL,
  `vei_hod_pulsos_acumulados` INT NULL,
  `chave_estrangeira` VARCHAR(255) NULL,
  `status_homologacao` VARCHAR(255) NULL,
  `tipo_apontamento` VARCHAR(255) NULL,
  `percurso_pacman_total` INT NULL,
  `percurso_pacman_queimado` INT NULL,
  `KM_TOTAL` DECIMAL(18,4) NULL /* raw SQL: sr.KM_TOTAL -> setoresRealizadosDados.Km_Total (decimal?): MapaDeProducao, SetorAnaliticoPorRotaVeiculo, sr.* in ResumoColeta/ResumoMovimentacao/ResumoIndicadoresProdutividade */,
  `KM_PRODUTIVO_TOTAL` DECIMAL(18,4) NULL /* raw SQL: -> Km_Produtivo_Total (decimal?) */,
  `TEMPO_TOTAL` BIGINT NULL /* raw SQL: -> setoresRealizadosDados.Tempo_Total (long?), seconds */,
  `TEMPO_PRODUTIVO_TOTAL` BIGINT NULL /* raw SQL: -> Tempo_Produtivo_Total (long?), seconds (SEC_TO_TIME) */,
  `PRODUCAO_TOTAL` INT NULL /* raw SQL: sr.* -> setoresRealizadosResumo.Producao_Total (int?, /1000f) */,
  `QUANTIDADE_TOTAL_VIAGENS` INT NULL /* raw SQL: sr.* -> Quantidade_Total_Viagens (int?) */,
  `CONSUMO_TOTAL` INT NULL /* raw SQL: sr.* -> Consumo_Total (summed into a long) */,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_setores_realizados_codigooperacao` FOREIGN KEY (`codigooperacao`) REFERENCES `operacoes` (`codigo`),
  CONSTRAINT `fk_setores_realizados_codigosetor` FOREIGN KEY (`codigosetor`) REFERENCES `setores` (`codigo`),
  CONSTRAINT `fk_setores_realizados_codigoveiculo` FOREIGN KEY (`codigoveiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TabelasRepositorio (001_DashboardContexto/src/Dashboard.Contexto/Models/TabelasRepositorio.cs)
CREATE TABLE IF NOT EXISTS `tabelas_repositorio` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigoveiculo` INT NOT NULL,
  `codigodispositivo` INT NOT NULL,
  `codigomacro` INT NOT NULL,
  `descricao_macro` VARCHAR(255) NULL,
  `versao` VARCHAR(255) NULL,
  `crc` VARCHAR(255) NULL,
  `sessao` VARCHAR(255) NULL,
  `descricao_campo` VARCHAR(255) NULL,
  `posicao_campo` VARCHAR(255) NULL,
  `tipo_flag_campo` VARCHAR(255) NULL,
  `status_campo` INT NULL,
  `descricao_valorvalido` VARCHAR(255) NULL,
  `posicao_valorvalido` VARCHAR(255) NULL,
  `tipo_flag_valorvalido` VARCHAR(255) NULL,
  `status_valorvalido` INT NULL,
  `valor` VARCHAR(255) NULL,
  `id_funcao` VARCHAR(255) NULL,
  `descricao_funcao` VARCHAR(255) NULL,
  `datahora` DATETIME NOT NULL,
  `data_execucao` DATETIME NOT NULL,
  `horimetro` INT NULL,
  `hodometro` DOUBLE NULL,
  `vei_hod_hodometro` INT NULL,
  `vei_hod_pulsos_acumulados` INT NULL,
  `chave_estrangeira` VARCHAR(255) NULL,
  `tipo_apontamento` VARCHAR(255) NULL,
  `origem` INT NOT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_tabelas_repositorio_codigoveiculo` FOREIGN KEY (`codigoveiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- VeiculosFatorCalibragem (001_DashboardContexto/src/SIGMA/Dashboard.Contexto/Models/VeiculosFatorCalibragem.cs)
CREATE TABLE IF NOT EXISTS `veiculos_fatorcalibragem` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigoveiculo` INT NOT NULL,
  `fatorcalibragem` DOUBLE NULL,
  `datahora` DATETIME NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_veiculos_fatorcalibragem_codigoveiculo` FOREIGN KEY (`codigoveiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- SetoresAtivos (001_DashboardContexto/src/Dashboard.Contexto/Models/SetoresAtivos.cs)
CREATE TABLE IF NOT EXISTS `setores_ativos` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigosetor` INT NOT NULL,
  `codigoveiculo` INT NOT NULL,
  `codigostatus` INT NOT NULL,
  `data_execucao` DATETIME NOT NULL,
  `codigosetor_realizado` INT NOT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_setores_ativos_codigosetor_realizado` FOREIGN KEY (`codigosetor_realizado`) REFERENCES `setores_realizados` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Demandas (001_DashboardContexto/src/Dashboard.Contexto/Models/Demandas.cs)
CREATE TABLE IF NOT EXISTS `demandas` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigo_macro_setor` INT NOT NULL,
  `codigo_setor` INT NOT NULL,
  `codigo_regiao` INT NOT NULL,
  `codigo_bairro` INT NOT NULL,
  `codigo_fiscal` INT NOT NULL,
  `codigo_tipo_servico` INT NOT NULL,
  `codigo_sub_tipo_servico` INT NOT NULL,
  `codigo_responsavel` INT NOT NULL,
  `nome_solicitante` VARCHAR(255) NULL,
  `observacao` TEXT NULL,
  `data_abertura` DATETIME NULL,
  `data_atribuido` DATETIME NULL,
  `data_fechamento` DATETIME NULL,
  `mes` VARCHAR(255) NULL,
  `prioridade` VARCHAR(255) NULL,
  `latitude` INT NULL,
  `longitude` INT NULL,
  `endereco` VARCHAR(255) NULL,
  `status` VARCHAR(255) NULL,
  `tempo_total` INT NULL,
  `qtd_apontamentos` INT NULL,
  `qtd_fotos` INT NULL,
  `servico_igual_apontamentos` INT NOT NULL,
  `sub_servico_igual_apontamentos` INT NOT NULL,
  `servico_regiao` VARCHAR(255) NULL,
  `origem` VARCHAR(255) NULL,
  `demanda_fechada` INT NOT NULL,
  `dia_semana` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_demandas_codigo_bairro` FOREIGN KEY (`codigo_bairro`) REFERENCES `selveren_bairros` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_codigo_fiscal` FOREIGN KEY (`codigo_fiscal`) REFERENCES `fiscais` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_codigo_macro_setor` FOREIGN KEY (`codigo_macro_setor`) REFERENCES `selveren_macro_setores` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_codigo_regiao` FOREIGN KEY (`codigo_regiao`) REFERENCES `selveren_regioes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_codigo_responsavel` FOREIGN KEY (`codigo_responsavel`) REFERENCES `usuarios` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_codigo_setor` FOREIGN KEY (`codigo_setor`) REFERENCES `selveren_setores` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_codigo_sub_tipo_servico` FOREIGN KEY (`codigo_sub_tipo_servico`) REFERENCES `selveren_sub_tipo_servico` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_codigo_tipo_servico` FOREIGN KEY (`codigo_tipo_servico`) REFERENCES `selveren_tipo_servico` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- DemandasApontamentos (001_DashboardContexto/src/Dashboard.Contexto/Models/DemandasApontamentos.cs)
CREATE TABLE IF NOT EXISTS `demandas_apontamentos` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigo_demanda` INT NOT NULL,
  `codigo_fiscal` INT NOT NULL,
  `data` DATETIME NOT NULL,
  `latitude` INT NULL,
  `longitude` INT NULL,
  `endereco` VARCHAR(255) NULL,
  `status` VARCHAR(255) NULL,
  `observacao` TEXT NULL,
  `codigo_tipo_servico` INT NOT NULL,
  `codigo_sub_tipo_servico` INT NOT NULL,
  `qtd_fotos` INT NULL,
  `servico_igual_fotos` INT NOT NULL,
  `sub_servico_igual_fotos` INT NOT NULL,
  `demanda_fechada` INT NOT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_demandas_apontamentos_codigo_demanda` FOREIGN KEY (`codigo_demanda`) REFERENCES `demandas` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_apontamentos_codigo_fiscal` FOREIGN KEY (`codigo_fiscal`) REFERENCES `fiscais` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_apontamentos_codigo_sub_tipo_servico` FOREIGN KEY (`codigo_sub_tipo_servico`) REFERENCES `selveren_sub_tipo_servico` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_apontamentos_codigo_tipo_servico` FOREIGN KEY (`codigo_tipo_servico`) REFERENCES `selveren_tipo_servico` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- DemandasApontamentosFotos (001_DashboardContexto/src/Dashboard.Contexto/Models/DemandasApontamentosFotos.cs)
CREATE TABLE IF NOT EXISTS `demandas_apontamentos_fotos` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `data` DATETIME NOT NULL,
  `latitude` INT NULL,
  `longitude` INT NULL,
  `endereco` VARCHAR(255) NULL,
  `codigo_tipo_servico` INT NOT NULL,
  `codigo_sub_tipo_servico` INT NOT NULL,
  `codigo_apontamento_demanda` INT NOT NULL,
  `codigo_demanda` INT NOT NULL,
  `url` TEXT NULL,
  `demanda_fechada` INT NOT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_demandas_apontamentos_fotos_codigo_apontamento_demanda` FOREIGN KEY (`codigo_apontamento_demanda`) REFERENCES `demandas_apontamentos` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_apontamentos_fotos_codigo_demanda` FOREIGN KEY (`codigo_demanda`) REFERENCES `demandas` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_apontamentos_fotos_codigo_sub_tipo_servico` FOREIGN KEY (`codigo_sub_tipo_servico`) REFERENCES `selveren_sub_tipo_servico` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_demandas_apontamentos_fotos_codigo_tipo_servico` FOREIGN KEY (`codigo_tipo_servico`) REFERENCES `selveren_tipo_servico` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Tarefas (001_DashboardContexto/src/Dashboard.Contexto/Models/Tarefas.cs)
CREATE TABLE IF NOT EXISTS `tarefas` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigo_macro_setor` INT NOT NULL,
  `codigo_setor` INT NOT NULL,
  `codigo_regiao` INT NOT NULL,
  `codigo_bairro` INT NOT NULL,
  `codigo_fiscal` INT NOT NULL,
  `codigo_equipe` INT NOT NULL,
  `data_hora_inicio` DATETIME NULL,
  `data_hora_enviado` DATETIME NULL,
  `data_hora_fim` DATETIME NULL,
  `mes` VARCHAR(255) NULL,
  `status` VARCHAR(255) NULL,
  `qtd_apontamentos` INT NOT NULL,
  `qtd_fotos` INT NOT NULL,
  `tempo_total` INT NOT NULL,
  `tarefa_fechada` INT NOT NULL,
  `dia_semana` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_tarefas_codigo_bairro` FOREIGN KEY (`codigo_bairro`) REFERENCES `selveren_bairros` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_codigo_equipe` FOREIGN KEY (`codigo_equipe`) REFERENCES `selveren_equipes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_codigo_fiscal` FOREIGN KEY (`codigo_fiscal`) REFERENCES `fiscais` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_codigo_macro_setor` FOREIGN KEY (`codigo_macro_setor`) REFERENCES `selveren_macro_setores` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_codigo_regiao` FOREIGN KEY (`codigo_regiao`) REFERENCES `selveren_regioes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_codigo_setor` FOREIGN KEY (`codigo_setor`) REFERENCES `selveren_setores` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TarefasApontamentos (001_DashboardContexto/src/Dashboard.Contexto/Models/TarefasApontamentos.cs)
CREATE TABLE IF NOT EXISTS `tarefas_apontamentos` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigo_tarefa` INT NOT NULL,
  `codigo_macro_setor` INT NOT NULL,
  `codigo_setor` INT NOT NULL,
  `codigo_regiao` INT NOT NULL,
  `codigo_bairro` INT NOT NULL,
  `data` DATETIME NOT NULL,
  `latitude` INT NULL,
  `longitude` INT NULL,
  `endereco` VARCHAR(255) NULL,
  `status` VARCHAR(255) NULL,
  `codigo_tipo_servico` INT NOT NULL,
  `codigo_sub_tipo_servico` INT NOT NULL,
  `qtd_fotos` INT NOT NULL,
  `tarefa_fechada` INT NOT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_tarefas_apontamentos_codigo_bairro` FOREIGN KEY (`codigo_bairro`) REFERENCES `selveren_bairros` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_apontamentos_codigo_macro_setor` FOREIGN KEY (`codigo_macro_setor`) REFERENCES `selveren_macro_setores` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_apontamentos_codigo_regiao` FOREIGN KEY (`codigo_regiao`) REFERENCES `selveren_regioes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_apontamentos_codigo_setor` FOREIGN KEY (`codigo_setor`) REFERENCES `selveren_setores` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_apontamentos_codigo_sub_tipo_servico` FOREIGN KEY (`codigo_sub_tipo_servico`) REFERENCES `selveren_sub_tipo_servico` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_apontamentos_codigo_tarefa` FOREIGN KEY (`codigo_tarefa`) REFERENCES `tarefas` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_apontamentos_codigo_tipo_servico` FOREIGN KEY (`codigo_tipo_servico`) REFERENCES `selveren_tipo_servico` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- SelverenBairros (001_DashboardContexto/src/SELVEREN/Dashboard.Contexto/Models/SelverenBairros.cs)
CREATE TABLE IF NOT EXISTS `selveren_bairros` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- SelverenEquipes (001_DashboardContexto/src/SELVEREN/Dashboard.Contexto/Models/SelverenEquipes.cs)
CREATE TABLE IF NOT EXISTS `selveren_equipes` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- SelverenMacroSetores (001_DashboardContexto/src/SELVEREN/Dashboard.Contexto/Models/SelverenMacroSetores.cs)
CREATE TABLE IF NOT EXISTS `selveren_macro_setores` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- SelverenRegioes (001_DashboardContexto/src/SELVEREN/Dashboard.Contexto/Models/SelverenRegioes.cs)
CREATE TABLE IF NOT EXISTS `selveren_regioes` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- SelverenSetores (001_DashboardContexto/src/SELVEREN/Dashboard.Contexto/Models/SelverenSetores.cs)
CREATE TABLE IF NOT EXISTS `selveren_setores` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- SelverenSubTipoServico (001_DashboardContexto/src/SELVEREN/Dashboard.Contexto/Models/SelverenSubTipoServico.cs)
CREATE TABLE IF NOT EXISTS `selveren_sub_tipo_servico` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- SelverenTipoServico (001_DashboardContexto/src/SELVEREN/Dashboard.Contexto/Models/SelverenTipoServico.cs)
CREATE TABLE IF NOT EXISTS `selveren_tipo_servico` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Fiscais (001_DashboardContexto/src/DashboardContextoLanvaLix/Dashboard.Contexto/Models/Fiscais.cs)
CREATE TABLE IF NOT EXISTS `fiscais` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `nome` VARCHAR(255) NULL,
  `codigoempresa` INT NULL,
  `codigotipousuario` INT NULL,
  `email` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Referencias (001_DashboardContexto/src/Contexto/Models/Referencias.cs)
CREATE TABLE IF NOT EXISTS `referencias` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  `tipo` VARCHAR(255) NULL,
  `tipo_cliente_refencia` VARCHAR(255) NULL,
  `codigoempresa` INT NULL,
  `latitude` INT NULL,
  `longitude` INT NULL,
  `raio` INT NULL,
  `endereco` VARCHAR(255) NULL,
  `numero` INT NULL,
  `complemento` VARCHAR(255) NULL,
  `cep` VARCHAR(255) NULL,
  `cidade` VARCHAR(255) NULL,
  `uf` VARCHAR(255) NULL,
  `bairro` VARCHAR(255) NULL,
  `contato` VARCHAR(255) NULL,
  `contato_fone` VARCHAR(255) NULL,
  `observacao` TEXT NULL,
  `chaveestrangeira` VARCHAR(255) NULL,
  `rfid` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- VeiculosUltimaParada (001_DashboardContexto/src/SIGMA/Dashboard.Contexto/Models/VeiculosUltimaParada.cs)
CREATE TABLE IF NOT EXISTS `veiculos_ultima_parada` (
  `codigoveiculo` INT NOT NULL,
  `codigoempresa` INT NULL,
  `datahora` DATETIME NOT NULL,
  `latitude` INT NOT NULL,
  `longitude` INT NOT NULL,
  `codigoclientereferencia` INT NULL,
  `clientereferencia` VARCHAR(255) NULL,
  `endereco` VARCHAR(255) NULL,
  `numero` INT NULL,
  `bairro` VARCHAR(255) NULL,
  `cidade` VARCHAR(255) NULL,
  `uf` VARCHAR(255) NULL,
  `tipo_cliente_refencia` VARCHAR(255) NULL,
  PRIMARY KEY (`codigoveiculo`),
  CONSTRAINT `fk_veiculos_ultima_parada_codigoclientereferencia` FOREIGN KEY (`codigoclientereferencia`) REFERENCES `referencias` (`codigo`),
  CONSTRAINT `fk_veiculos_ultima_parada_codigoveiculo` FOREIGN KEY (`codigoveiculo`) REFERENCES `veiculos` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Coletores (001_DashboardContexto/src/Dashboard.Contexto/Models/Coletores.cs)
CREATE TABLE IF NOT EXISTS `coletores` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigoempresa` INT NOT NULL,
  `nome` VARCHAR(255) NULL,
  `matricula` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- RequisicoesGeocodeDiarias (001_DashboardContexto/src/Contexto/Models/RequisicoesGeocodeDiarias.cs)
CREATE TABLE IF NOT EXISTS `requisicoes_geocode_diarias` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `dia` DATETIME NOT NULL,
  `quantidade` INT NOT NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ResumoMensalIndicadoresColeta (001_DashboardContexto/src/Contexto/Models/ResumoMensalIndicadoresColeta.cs)
CREATE TABLE IF NOT EXISTS `resumo_mensal_indicadores_coleta` (
  `macro_setor` VARCHAR(255) NOT NULL,
  `mes` INT NOT NULL,
  `ano` INT NOT NULL,
  `codigoempresa` INT NOT NULL,
  `nome_mes` VARCHAR(255) NULL,
  `producao_total` INT NOT NULL,
  `producao_primeiro_periodo` INT NOT NULL,
  `producao_segundo_periodo` INT NOT NULL,
  `tempo_produtivo_total` INT NOT NULL,
  `tempo_produtivo_primeiro_periodo` INT NOT NULL,
  `tempo_produtivo_segundo_periodo` INT NOT NULL,
  `tempo_improdutivo_total` INT NOT NULL,
  `tempo_improdutivo_primeiro_periodo` INT NOT NULL,
  `tempo_improdutivo_segundo_periodo` INT NOT NULL,
  `tempo_total` INT NOT NULL,
  `tempo_primeiro_periodo` INT NOT NULL,
  `tempo_segundo_periodo` INT NOT NULL,
  `horimetro_produtivo_total` INT NOT NULL,
  `horimetro_produtivo_primeiro_periodo` INT NOT NULL,
  `horimetro_produtivo_segundo_periodo` INT NOT NULL,
  `horimetro_improdutivo_total` INT NOT NULL,
  `horimetro_improdutivo_primeiro_periodo` INT NOT NULL,
  `horimetro_improdutivo_segundo_periodo` INT NOT NULL,
  `horimetro_total` INT NOT NULL,
  `horimetro_primeiro_periodo` INT NOT NULL,
  `horimetro_segundo_periodo` INT NOT NULL,
  `km_produtivo_total` DECIMAL(18,4) NOT NULL,
  `km_produtivo_primeiro_periodo` DECIMAL(18,4) NOT NULL,
  `km_produtivo_segundo_periodo` DECIMAL(18,4) NOT NULL,
  `km_improdutivo_total` DECIMAL(18,4) NOT NULL,
  `km_improdutivo_primeiro_periodo` DECIMAL(18,4) NOT NULL,
  `km_improdutivo_segundo_periodo` DECIMAL(18,4) NOT NULL,
  `km_total` DECIMAL(18,4) NOT NULL,
  `km_primeiro_periodo` DECIMAL(18,4) NOT NULL,
  `km_segundo_periodo` DECIMAL(18,4) NOT NULL,
  `quantidade_total_viagens` INT NOT NULL,
  `quantidade_total_viagens_primeiro_periodo` INT NOT NULL,
  `quantidade_total_viagens_segundo_periodo` INT NOT NULL,
  `quantidade_total_socorros` INT NOT NULL,
  `quantidade_total_socorros_primeiro_periodo` INT NOT NULL,
  `quantidade_total_socorros_segundo_periodo` INT NOT NULL,
  `quantidade_total_paradas` INT NOT NULL,
  `quantidade_total_paradas_primeiro_periodo` INT NOT NULL,
  `quantidade_total_paradas_segundo_periodo` INT NOT NULL,
  `tempo_total_paradas` INT NOT NULL,
  `tempo_total_paradas_primeiro_periodo` INT NOT NULL,
  `tempo_total_paradas_segundo_periodo` INT NOT NULL,
  `velocidade_media_produtiva` DECIMAL(18,4) NOT NULL,
  `velocidade_media_improdutiva` DECIMAL(18,4) NOT NULL,
  `quantidade_setores_velocidade_media_produtiva` INT NOT NULL,
  `quantidade_setores_velocidade_media_improdutiva` INT NOT NULL,
  PRIMARY KEY (`macro_setor`, `mes`, `ano`, `codigoempresa`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- LinhasTabelas (001_DashboardContexto/src/Contexto/Models/LinhasTabelas.cs)
CREATE TABLE IF NOT EXISTS `linhas_tabelas` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigoempresa` INT NULL,
  `codigo_operacao` INT NULL,
  `identificador_linha` VARCHAR(255) NULL,
  `identificador_tabela` VARCHAR(255) NULL,
  `identificador_jornada` VARCHAR(255) NULL,
  `descricao_linha` VARCHAR(255) NULL,
  `data_execucao` DATETIME NULL,
  `data_hora_ativacao` DATETIME NULL,
  `viagens` FLOAT NULL,
  `tipo_veiculo` VARCHAR(255) NULL,
  `data_hora_inicio` DATETIME NULL,
  `codigo_linha` INT NULL,
  `carregado` VARCHAR(255) NULL,
  `status_remocao` VARCHAR(255) NULL,
  `data_hora_fim_realizado` DATETIME NULL,
  `data_hora_fim_previsto` DATETIME NULL,
  `tipo_fim_realizado` INT NULL,
  `atualizado` VARCHAR(255) NULL,
  `data_hora_insercao` DATETIME NOT NULL,
  `datahora_ultimo_historico` DATETIME NOT NULL,
  `codigo_linha_integracao` INT NULL,
  `valido` VARCHAR(255) NULL,
  `exportado` VARCHAR(255) NULL,
  `datahora_ultimo_historico_envio` DATETIME NOT NULL,
  `viagens_previstas_real` FLOAT NULL,
  `viagens_realizadas` FLOAT NULL,
  `viagens_naorealizadas` FLOAT NULL,
  `tempo_real_previsto` FLOAT NOT NULL,
  `tempo_real_realizado` FLOAT NOT NULL,
  `status_viagem` VARCHAR(255) NULL,
  `cancelado` VARCHAR(255) NULL,
  `troca` VARCHAR(255) NULL,
  `foi_substituido` VARCHAR(255) NULL,
  `tem_pai` VARCHAR(255) NULL,
  `finalizado` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  KEY `DATA_EXECUCAO` (`data_execucao`) /* raw SQL: FROM linhas_tabelas lt USE INDEX (DATA_EXECUCAO): Consumo, RankingConsumo */,
  CONSTRAINT `fk_linhas_tabelas_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- LinhasTerminais (001_DashboardContexto/src/Contexto/Models/LinhasTerminais.cs)
CREATE TABLE IF NOT EXISTS `linhas_terminais` (
  `codigo` INT NOT NULL,
  `codigo_pai` INT NOT NULL,
  `descricao_linha` VARCHAR(255) NULL,
  `codigo_linhas_tabelas` INT NULL,
  `hora_prevista_chegada` DATETIME NULL,
  `hora_prevista_saida` DATETIME NULL,
  `hora_realizada_chegada` DATETIME NULL,
  `hora_realizada_saida` DATETIME NULL,
  `excluido_operador` VARCHAR(255) NULL,
  `descricao_terminal` VARCHAR(255) NULL,
  `terminal_vigente` VARCHAR(255) NULL,
  `identificador_terminal` VARCHAR(255) NULL,
  `identificador_proximo_terminal` VARCHAR(255) NULL,
  `codigo_grupo_entidade` INT NULL,
  `identificador_itinerario` VARCHAR(255) NULL,
  `chegada_atrasada` VARCHAR(255) NULL,
  `chegada_adiantada` VARCHAR(255) NULL,
  `diferenca_chegada` INT NOT NULL,
  `saida_atrasada` VARCHAR(255) NULL,
  `saida_adiantada` VARCHAR(255) NULL,
  `diferenca_saida` INT NOT NULL,
  `chegada_anulada` VARCHAR(255) NULL,
  `saida_anulada` VARCHAR(255) NULL,
  `linha_tabela_origem` INT NULL,
  `chegada_veiculo` VARCHAR(255) NULL,
  `saida_veiculo` VARCHAR(255) NULL,
  `chegada_reprocesso` VARCHAR(255) NULL,
  `saida_reprocesso` VARCHAR(255) NULL,
  `chegada_suprimida` VARCHAR(255) NULL,
  `saida_suprimida` VARCHAR(255) NULL,
  `chegada_quebra_planejamento` VARCHAR(255) NULL,
  `saida_quebra_planejamento` VARCHAR(255) NULL,
  `chegada_atraso_operacao` VARCHAR(255) NULL,
  `saida_atraso_operacao` VARCHAR(255) NULL,
  `codigo_linhas_original` INT NULL,
  `velocidade_media` DECIMAL(18,4) NULL,
  `distancia_enlace` INT NULL,
  `horimetro` INT NULL,
  `hodometro` INT NULL,
  `codigo_veiculo_chegada` INT NULL,
  `codigo_linha` INT NULL,
  `codigo_linha_integracao` INT NULL,
  `identificador_linha` VARCHAR(255) NULL,
  `terminal_avulso` VARCHAR(255) NULL,
  `codigo_operacao` INT NULL,
  `codigo_grupo_linha` INT NULL,
  `desvio` VARCHAR(255) NULL,
  `exportado` VARCHAR(255) NULL,
  `consumo` INT NULL,
  `consumo_parcial` INT NULL,
  `CODIGO_VEICULO_SAIDA` INT NULL /* raw SQL: ltt.CODIGO_VEICULO_SAIDA: FCV* services; KMVivoMortoTerminal.Codigo_Veiculo_Saida (int?) */,
  `PK_PROXIMO` INT NULL /* raw SQL: LEFT JOIN linhas_terminais ltt1 ON ltt1.CODIGO = ltt.PK_PROXIMO: FCVEficienciaLinha, FCVPontualidadeLinhaVeiculo; KMVivoMoto.Pk_Proximo */,
  `PK_ANTERIOR` INT NULL /* raw SQL: ltt.* -> KMVivoMoto.Pk_Anterior (int?) */,
  `DISTANCIA_PERCORRIDA` INT NULL /* raw SQL: SUM(...DISTANCIA_PERCORRIDA): Consumo, RankingConsumo, ControleEnvioConsumo */,
  `IDENTIFICADOR_MOTORISTA` VARCHAR(255) NULL /* raw SQL: JOIN motoristas m ON m.CODIGO = ltt.IDENTIFICADOR_MOTORISTA: Consumo */,
  `HODOMETRO_SOBRA` INT NULL /* raw SQL: SELECT * FROM linhas_terminais -> KMVivoMortoTerminal.Hodometro_Sobra (int?): FCVKMProdutidoImprodutivo */,
  `HODOMETRO_SAIDA` INT NULL /* raw SQL: -> Hodometro_Saida (int?) */,
  `HODOMETRO_SOBRA_SAIDA` INT NULL /* raw SQL: -> Hodometro_Sobra_Saida (int?) */,
  `KMPRODUTIVO` DOUBLE NULL /* raw SQL: ltt.* -> KMVivoMoto.KMProdutivo (double): FCVKMProdutidoImprodutivo */,
  `KMIMPRODUTIVO` DOUBLE NULL /* raw SQL: ltt.* -> KMVivoMoto.KMImprodutivo (double) */,
  PRIMARY KEY (`codigo`, `codigo_pai`),
  KEY `HORA_PREVISTA_CHEGADA` (`hora_prevista_chegada`) /* raw SQL: FROM linhas_terminais lt USE INDEX (HORA_PREVISTA_CHEGADA): ControleEnvioConsumo */,
  CONSTRAINT `fk_linhas_terminais_codigo_linhas_tabelas` FOREIGN KEY (`codigo_linhas_tabelas`) REFERENCES `linhas_tabelas` (`codigo`),
  CONSTRAINT `fk_linhas_terminais_codigo_veiculo_chegada` FOREIGN KEY (`codigo_veiculo_chegada`) REFERENCES `veiculos` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TipoAgrupamento (001_DashboardContexto/src/SIGMA/Dashboard.Contexto/Models/TipoAgrupamento.cs)
CREATE TABLE IF NOT EXISTS `tipo_agrupamento` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  `identificador` VARCHAR(255) NULL,
  `codigo_operacao` INT NULL,
  `ativo` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_tipo_agrupamento_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- DescricaoAlarmesOperacao (001_DashboardContexto/src/Dashboard.Contexto/Models/DescricaoAlarmesOperacao.cs)
CREATE TABLE IF NOT EXISTS `descricaoalarmesoperacao` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  `telemetria` VARCHAR(255) NULL,
  `toleranciaquantidade` VARCHAR(255) NULL,
  `identificador` VARCHAR(255) NULL,
  `codigoevento` INT NULL,
  `configuradopararelatorio` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_descricaoalarmesoperacao_codigoevento` FOREIGN KEY (`codigoevento`) REFERENCES `alarmes_identificadores` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesPesoVigente (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesPesoVigente.cs)
CREATE TABLE IF NOT EXISTS `alarmes_pesovigente` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigoalarmeoperacao` INT NULL,
  `data_cadastro` DATETIME NULL,
  `data_vigencia` DATETIME NULL,
  `data_fim` DATETIME NULL,
  `peso` INT NULL,
  `permitido` DECIMAL(18,4) NULL,
  `ativo` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_alarmes_pesovigente_codigoalarmeoperacao` FOREIGN KEY (`codigoalarmeoperacao`) REFERENCES `descricaoalarmesoperacao` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesHroa1Telemetria (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesHroa1Telemetria.cs)
CREATE TABLE IF NOT EXISTS `alarmes_hroa1_telemetria` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `agrupamento1` VARCHAR(255) NOT NULL,
  `codigoalarme` INT NOT NULL,
  `codigoempresa` INT NULL,
  `quantidade` INT NOT NULL,
  `duracao` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `agrupamento1`, `codigoalarme`),
  CONSTRAINT `fk_alarmes_hroa1_telemetria_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_hroa1_telemetria_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_hroa1_telemetria_codigoalarme` FOREIGN KEY (`codigoalarme`) REFERENCES `descricaoalarmesoperacao` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesHroa2Telemetria (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesHroa2Telemetria.cs)
CREATE TABLE IF NOT EXISTS `alarmes_hroa2_telemetria` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `agrupamento2` VARCHAR(255) NOT NULL,
  `codigoalarme` INT NOT NULL,
  `codigoempresa` INT NULL,
  `quantidade` INT NOT NULL,
  `duracao` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `agrupamento2`, `codigoalarme`),
  CONSTRAINT `fk_alarmes_hroa2_telemetria_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_hroa2_telemetria_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_hroa2_telemetria_codigoalarme` FOREIGN KEY (`codigoalarme`) REFERENCES `descricaoalarmesoperacao` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesHromTelemetria (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesHromTelemetria.cs)
CREATE TABLE IF NOT EXISTS `alarmes_hrom_telemetria` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `codigo_motorista` VARCHAR(255) NOT NULL,
  `codigoalarme` INT NOT NULL,
  `codigoempresa` INT NULL,
  `quantidade` INT NOT NULL,
  `duracao` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `codigo_motorista`, `codigoalarme`),
  CONSTRAINT `fk_alarmes_hrom_telemetria_codigo_motorista_codigoempresa` FOREIGN KEY (`codigo_motorista`, `codigoempresa`) REFERENCES `motoristas` (`codigo`, `codigoempresa`),
  CONSTRAINT `fk_alarmes_hrom_telemetria_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_hrom_telemetria_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_hrom_telemetria_codigoalarme` FOREIGN KEY (`codigoalarme`) REFERENCES `descricaoalarmesoperacao` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesHroTelemetria (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesHroTelemetria.cs)
CREATE TABLE IF NOT EXISTS `alarmes_hro_telemetria` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `codigoalarme` INT NOT NULL,
  `codigoempresa` INT NULL,
  `quantidade` INT NOT NULL,
  `duracao` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `codigoalarme`),
  CONSTRAINT `fk_alarmes_hro_telemetria_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_hro_telemetria_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_hro_telemetria_codigoalarme` FOREIGN KEY (`codigoalarme`) REFERENCES `descricaoalarmesoperacao` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesRoa1Telemetria (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesRoa1Telemetria.cs)
CREATE TABLE IF NOT EXISTS `alarmes_roa1_telemetria` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `agrupamento1` VARCHAR(255) NOT NULL,
  `codigoalarme` INT NOT NULL,
  `codigoempresa` INT NULL,
  `quantidade` INT NOT NULL,
  `duracao` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `agrupamento1`, `codigoalarme`),
  CONSTRAINT `fk_alarmes_roa1_telemetria_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_roa1_telemetria_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_roa1_telemetria_codigoalarme` FOREIGN KEY (`codigoalarme`) REFERENCES `descricaoalarmesoperacao` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesRoa2Telemetria (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesRoa2Telemetria.cs)
CREATE TABLE IF NOT EXISTS `alarmes_roa2_telemetria` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `agrupamento2` VARCHAR(255) NOT NULL,
  `codigoalarme` INT NOT NULL,
  `codigoempresa` INT NULL,
  `quantidade` INT NOT NULL,
  `duracao` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `agrupamento2`, `codigoalarme`),
  CONSTRAINT `fk_alarmes_roa2_telemetria_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_roa2_telemetria_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_roa2_telemetria_codigoalarme` FOREIGN KEY (`codigoalarme`) REFERENCES `descricaoalarmesoperacao` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesRomTelemetria (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesRomTelemetria.cs)
CREATE TABLE IF NOT EXISTS `alarmes_rom_telemetria` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `codigo_motorista` VARCHAR(255) NOT NULL,
  `codigoalarme` INT NOT NULL,
  `codigoempresa` INT NULL,
  `quantidade` INT NOT NULL,
  `duracao` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `codigo_motorista`, `codigoalarme`),
  CONSTRAINT `fk_alarmes_rom_telemetria_codigo_motorista_codigoempresa` FOREIGN KEY (`codigo_motorista`, `codigoempresa`) REFERENCES `motoristas` (`codigo`, `codigoempresa`),
  CONSTRAINT `fk_alarmes_rom_telemetria_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_rom_telemetria_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_rom_telemetria_codigoalarme` FOREIGN KEY (`codigoalarme`) REFERENCES `descricaoalarmesoperacao` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesRoTelemetria (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesRoTelemetria.cs)
CREATE TABLE IF NOT EXISTS `alarmes_ro_telemetria` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `codigoalarme` INT NOT NULL,
  `codigoempresa` INT NULL,
  `quantidade` INT NOT NULL,
  `duracao` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `codigoalarme`),
  CONSTRAINT `fk_alarmes_ro_telemetria_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_ro_telemetria_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_alarmes_ro_telemetria_codigoalarme` FOREIGN KEY (`codigoalarme`) REFERENCES `descricaoalarmesoperacao` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TelemetriaHro (001_DashboardContexto/src/DashboardContexto/Models/TelemetriaHro.cs)
CREATE TABLE IF NOT EXISTS `telemetria_hro` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `codigoempresa` INT NOT NULL,
  `qtde_freio_pe` INT NOT NULL,
  `qtde_freio_estacionamento` INT NOT NULL,
  `hodometro` DECIMAL(18,4) NOT NULL,
  `vel_maxima` INT NOT NULL,
  `tempo_movimento` INT NOT NULL,
  `tempo_movimento1` INT NOT NULL,
  `tempo_movimento2` INT NOT NULL,
  `tempo_movimento3` INT NOT NULL,
  `tempo_movimento4` INT NOT NULL,
  `tempo_total` INT NOT NULL,
  `tempo_faixaverde` INT NOT NULL,
  `tempo_dentro_faixaverde` INT NOT NULL,
  `faixa_velocidade1` INT NOT NULL,
  `faixa_velocidade2` INT NOT NULL,
  `faixa_velocidade3` INT NOT NULL,
  `faixa_velocidade4` INT NOT NULL,
  `faixa_velocidade5` INT NOT NULL,
  `faixa_velocidade6` INT NOT NULL,
  `faixa_giro1` INT NOT NULL,
  `faixa_giro2` INT NOT NULL,
  `faixa_giro3` INT NOT NULL,
  `faixa_giro4` INT NOT NULL,
  `faixa_giro5` INT NOT NULL,
  `consumo_parcial` INT NULL,
  `tempopedalacel1` INT NOT NULL,
  `tempopedalacel2` INT NOT NULL,
  `tempopedalacel3` INT NOT NULL,
  `tempopedalacel4` INT NOT NULL,
  `tempopedalacel5` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`),
  CONSTRAINT `fk_telemetria_hro_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_hro_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TelemetriaHroa1 (001_DashboardContexto/src/DashboardContexto/Models/TelemetriaHroa1.cs)
CREATE TABLE IF NOT EXISTS `telemetria_hroa1` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `agrupamento1` VARCHAR(255) NOT NULL,
  `codigoempresa` INT NOT NULL,
  `qtde_freio_pe` INT NOT NULL,
  `qtde_freio_estacionamento` INT NOT NULL,
  `hodometro` DECIMAL(18,4) NOT NULL,
  `vel_maxima` INT NOT NULL,
  `tempo_movimento` INT NOT NULL,
  `tempo_movimento1` INT NOT NULL,
  `tempo_movimento2` INT NOT NULL,
  `tempo_movimento3` INT NOT NULL,
  `tempo_movimento4` INT NOT NULL,
  `tempo_total` INT NOT NULL,
  `tempo_faixaverde` INT NOT NULL,
  `tempo_dentro_faixaverde` INT NOT NULL,
  `faixa_velocidade1` INT NOT NULL,
  `faixa_velocidade2` INT NOT NULL,
  `faixa_velocidade3` INT NOT NULL,
  `faixa_velocidade4` INT NOT NULL,
  `faixa_velocidade5` INT NOT NULL,
  `faixa_velocidade6` INT NOT NULL,
  `faixa_giro1` INT NOT NULL,
  `faixa_giro2` INT NOT NULL,
  `faixa_giro3` INT NOT NULL,
  `faixa_giro4` INT NOT NULL,
  `faixa_giro5` INT NOT NULL,
  `consumo_parcial` INT NULL,
  `tempopedalacel1` INT NOT NULL,
  `tempopedalacel2` INT NOT NULL,
  `tempopedalacel3` INT NOT NULL,
  `tempopedalacel4` INT NOT NULL,
  `tempopedalacel5` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `agrupamento1`),
  CONSTRAINT `fk_telemetria_hroa1_agrupamento1` FOREIGN KEY (`agrupamento1`) REFERENCES `agrupamento` (`identificador`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_hroa1_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_hroa1_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TelemetriaHroa2 (001_DashboardContexto/src/DashboardContexto/Models/TelemetriaHroa2.cs)
CREATE TABLE IF NOT EXISTS `telemetria_hroa2` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `agrupamento2` VARCHAR(255) NOT NULL,
  `codigoempresa` INT NOT NULL,
  `qtde_freio_pe` INT NOT NULL,
  `qtde_freio_estacionamento` INT NOT NULL,
  `hodometro` DECIMAL(18,4) NOT NULL,
  `vel_maxima` INT NOT NULL,
  `tempo_movimento` INT NOT NULL,
  `tempo_movimento1` INT NOT NULL,
  `tempo_movimento2` INT NOT NULL,
  `tempo_movimento3` INT NOT NULL,
  `tempo_movimento4` INT NOT NULL,
  `tempo_total` INT NOT NULL,
  `tempo_faixaverde` INT NOT NULL,
  `tempo_dentro_faixaverde` INT NOT NULL,
  `faixa_velocidade1` INT NOT NULL,
  `faixa_velocidade2` INT NOT NULL,
  `faixa_velocidade3` INT NOT NULL,
  `faixa_velocidade4` INT NOT NULL,
  `faixa_velocidade5` INT NOT NULL,
  `faixa_velocidade6` INT NOT NULL,
  `faixa_giro1` INT NOT NULL,
  `faixa_giro2` INT NOT NULL,
  `faixa_giro3` INT NOT NULL,
  `faixa_giro4` INT NOT NULL,
  `faixa_giro5` INT NOT NULL,
  `consumo_parcial` INT NULL,
  `tempopedalacel1` INT NOT NULL,
  `tempopedalacel2` INT NOT NULL,
  `tempopedalacel3` INT NOT NULL,
  `tempopedalacel4` INT NOT NULL,
  `tempopedalacel5` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `agrupamento2`),
  CONSTRAINT `fk_telemetria_hroa2_agrupamento2` FOREIGN KEY (`agrupamento2`) REFERENCES `agrupamento` (`identificador`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_hroa2_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_hroa2_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TelemetriaHrom (001_DashboardContexto/src/DashboardContexto/Models/TelemetriaHrom.cs)
CREATE TABLE IF NOT EXISTS `telemetria_hrom` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `codigo_motorista` VARCHAR(255) NOT NULL,
  `codigoempresa` INT NOT NULL,
  `qtde_freio_pe` INT NOT NULL,
  `qtde_freio_estacionamento` INT NOT NULL,
  `hodometro` DECIMAL(18,4) NOT NULL,
  `vel_maxima` INT NOT NULL,
  `tempo_movimento` INT NOT NULL,
  `tempo_movimento1` INT NOT NULL,
  `tempo_movimento2` INT NOT NULL,
  `tempo_movimento3` INT NOT NULL,
  `tempo_movimento4` INT NOT NULL,
  `tempo_total` INT NOT NULL,
  `tempo_faixaverde` INT NOT NULL,
  `tempo_dentro_faixaverde` INT NOT NULL,
  `faixa_velocidade1` INT NOT NULL,
  `faixa_velocidade2` INT NOT NULL,
  `faixa_velocidade3` INT NOT NULL,
  `faixa_velocidade4` INT NOT NULL,
  `faixa_velocidade5` INT NOT NULL,
  `faixa_velocidade6` INT NOT NULL,
  `faixa_giro1` INT NOT NULL,
  `faixa_giro2` INT NOT NULL,
  `faixa_giro3` INT NOT NULL,
  `faixa_giro4` INT NOT NULL,
  `faixa_giro5` INT NOT NULL,
  `tempopedalacel1` INT NOT NULL,
  `tempopedalacel2` INT NOT NULL,
  `tempopedalacel3` INT NOT NULL,
  `tempopedalacel4` INT NOT NULL,
  `tempopedalacel5` INT NOT NULL,
  `consumo_parcial` INT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `codigo_motorista`),
  CONSTRAINT `fk_telemetria_hrom_codigo_motorista_codigoempresa` FOREIGN KEY (`codigo_motorista`, `codigoempresa`) REFERENCES `motoristas` (`codigo`, `codigoempresa`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_hrom_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_hrom_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TelemetriaRo (001_DashboardContexto/src/DashboardContexto/Models/TelemetriaRo.cs)
CREATE TABLE IF NOT EXISTS `telemetria_ro` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `codigoempresa` INT NOT NULL,
  `qtde_freio_pe` INT NOT NULL,
  `qtde_freio_estacionamento` INT NOT NULL,
  `hodometro` DECIMAL(18,4) NOT NULL,
  `vel_maxima` INT NOT NULL,
  `tempo_movimento` INT NOT NULL,
  `tempo_movimento1` INT NOT NULL,
  `tempo_movimento2` INT NOT NULL,
  `tempo_movimento3` INT NOT NULL,
  `tempo_movimento4` INT NOT NULL,
  `tempo_total` INT NOT NULL,
  `tempo_faixaverde` INT NOT NULL,
  `tempo_dentro_faixaverde` INT NOT NULL,
  `faixa_velocidade1` INT NOT NULL,
  `faixa_velocidade2` INT NOT NULL,
  `faixa_velocidade3` INT NOT NULL,
  `faixa_velocidade4` INT NOT NULL,
  `faixa_velocidade5` INT NOT NULL,
  `faixa_velocidade6` INT NOT NULL,
  `faixa_giro1` INT NOT NULL,
  `faixa_giro2` INT NOT NULL,
  `faixa_giro3` INT NOT NULL,
  `faixa_giro4` INT NOT NULL,
  `faixa_giro5` INT NOT NULL,
  `consumo_parcial` INT NULL,
  `tempopedalacel1` INT NOT NULL,
  `tempopedalacel2` INT NOT NULL,
  `tempopedalacel3` INT NOT NULL,
  `tempopedalacel4` INT NOT NULL,
  `tempopedalacel5` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`),
  CONSTRAINT `fk_telemetria_ro_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_ro_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TelemetriaRoa1 (001_DashboardContexto/src/DashboardContexto/Models/TelemetriaRoa1.cs)
CREATE TABLE IF NOT EXISTS `telemetria_roa1` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `agrupamento1` VARCHAR(255) NOT NULL,
  `codigoempresa` INT NOT NULL,
  `qtde_freio_pe` INT NOT NULL,
  `qtde_freio_estacionamento` INT NOT NULL,
  `hodometro` DECIMAL(18,4) NOT NULL,
  `vel_maxima` INT NOT NULL,
  `tempo_movimento` INT NOT NULL,
  `tempo_movimento1` INT NOT NULL,
  `tempo_movimento2` INT NOT NULL,
  `tempo_movimento3` INT NOT NULL,
  `tempo_movimento4` INT NOT NULL,
  `tempo_total` INT NOT NULL,
  `tempo_faixaverde` INT NOT NULL,
  `tempo_dentro_faixaverde` INT NOT NULL,
  `faixa_velocidade1` INT NOT NULL,
  `faixa_velocidade2` INT NOT NULL,
  `faixa_velocidade3` INT NOT NULL,
  `faixa_velocidade4` INT NOT NULL,
  `faixa_velocidade5` INT NOT NULL,
  `faixa_velocidade6` INT NOT NULL,
  `faixa_giro1` INT NOT NULL,
  `faixa_giro2` INT NOT NULL,
  `faixa_giro3` INT NOT NULL,
  `faixa_giro4` INT NOT NULL,
  `faixa_giro5` INT NOT NULL,
  `consumo_parcial` INT NULL,
  `tempopedalacel1` INT NOT NULL,
  `tempopedalacel2` INT NOT NULL,
  `tempopedalacel3` INT NOT NULL,
  `tempopedalacel4` INT NOT NULL,
  `tempopedalacel5` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `agrupamento1`),
  CONSTRAINT `fk_telemetria_roa1_agrupamento1` FOREIGN KEY (`agrupamento1`) REFERENCES `agrupamento` (`identificador`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_roa1_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_roa1_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TelemetriaRoa2 (001_DashboardContexto/src/DashboardContexto/Models/TelemetriaRoa2.cs)
CREATE TABLE IF NOT EXISTS `telemetria_roa2` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `agrupamento2` VARCHAR(255) NOT NULL,
  `codigoempresa` INT NOT NULL,
  `qtde_freio_pe` INT NOT NULL,
  `qtde_freio_estacionamento` INT NOT NULL,
  `hodometro` DECIMAL(18,4) NOT NULL,
  `vel_maxima` INT NOT NULL,
  `tempo_movimento` INT NOT NULL,
  `tempo_movimento1` INT NOT NULL,
  `tempo_movimento2` INT NOT NULL,
  `tempo_movimento3` INT NOT NULL,
  `tempo_movimento4` INT NOT NULL,
  `tempo_total` INT NOT NULL,
  `tempo_faixaverde` INT NOT NULL,
  `tempo_dentro_faixaverde` INT NOT NULL,
  `faixa_velocidade1` INT NOT NULL,
  `faixa_velocidade2` INT NOT NULL,
  `faixa_velocidade3` INT NOT NULL,
  `faixa_velocidade4` INT NOT NULL,
  `faixa_velocidade5` INT NOT NULL,
  `faixa_velocidade6` INT NOT NULL,
  `faixa_giro1` INT NOT NULL,
  `faixa_giro2` INT NOT NULL,
  `faixa_giro3` INT NOT NULL,
  `faixa_giro4` INT NOT NULL,
  `faixa_giro5` INT NOT NULL,
  `consumo_parcial` INT NULL,
  `tempopedalacel1` INT NOT NULL,
  `tempopedalacel2` INT NOT NULL,
  `tempopedalacel3` INT NOT NULL,
  `tempopedalacel4` INT NOT NULL,
  `tempopedalacel5` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `agrupamento2`),
  CONSTRAINT `fk_telemetria_roa2_agrupamento2` FOREIGN KEY (`agrupamento2`) REFERENCES `agrupamento` (`identificador`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_roa2_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_roa2_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TelemetriaRom (001_DashboardContexto/src/DashboardContexto/Models/TelemetriaRom.cs)
CREATE TABLE IF NOT EXISTS `telemetria_rom` (
  `datahora` DATETIME NOT NULL,
  `codigo_veiculo` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `codigo_motorista` VARCHAR(255) NOT NULL,
  `codigoempresa` INT NOT NULL,
  `qtde_freio_pe` INT NOT NULL,
  `qtde_freio_estacionamento` INT NOT NULL,
  `hodometro` DECIMAL(18,4) NOT NULL,
  `vel_maxima` INT NOT NULL,
  `tempo_movimento` INT NOT NULL,
  `tempo_movimento1` INT NOT NULL,
  `tempo_movimento2` INT NOT NULL,
  `tempo_movimento3` INT NOT NULL,
  `tempo_movimento4` INT NOT NULL,
  `tempo_total` INT NOT NULL,
  `tempo_faixaverde` INT NOT NULL,
  `tempo_dentro_faixaverde` INT NOT NULL,
  `faixa_velocidade1` INT NOT NULL,
  `faixa_velocidade2` INT NOT NULL,
  `faixa_velocidade3` INT NOT NULL,
  `faixa_velocidade4` INT NOT NULL,
  `faixa_velocidade5` INT NOT NULL,
  `faixa_velocidade6` INT NOT NULL,
  `faixa_giro1` INT NOT NULL,
  `faixa_giro2` INT NOT NULL,
  `faixa_giro3` INT NOT NULL,
  `faixa_giro4` INT NOT NULL,
  `faixa_giro5` INT NOT NULL,
  `consumo_parcial` INT NULL,
  `tempopedalacel1` INT NOT NULL,
  `tempopedalacel2` INT NOT NULL,
  `tempopedalacel3` INT NOT NULL,
  `tempopedalacel4` INT NOT NULL,
  `tempopedalacel5` INT NOT NULL,
  PRIMARY KEY (`datahora`, `codigo_veiculo`, `codigo_operacao`, `codigo_motorista`),
  CONSTRAINT `fk_telemetria_rom_codigo_motorista_codigoempresa` FOREIGN KEY (`codigo_motorista`, `codigoempresa`) REFERENCES `motoristas` (`codigo`, `codigoempresa`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_rom_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_telemetria_rom_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- VinculacoesTabelas (001_DashboardContexto/src/SIGMA/Dashboard.Contexto/Models/VinculacoesTabelas.cs)
CREATE TABLE IF NOT EXISTS `vinculacoes_tabelas` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigo_tabela_pai` INT NOT NULL,
  `codigo_tabela_filho` INT NOT NULL,
  `descricao` VARCHAR(255) NULL,
  `cod_campo_codigo_pai` INT NOT NULL,
  `codigo_indice_pai` INT NULL,
  `cod_campo_codigo_filho` INT NOT NULL,
  `codigo_indice_filho` INT NULL,
  `apagado` VARCHAR(255) NULL,
  `codigo_campo_retorno` INT NULL,
  `aba_disponivel_pai` VARCHAR(255) NULL,
  `aba_todos_pai` VARCHAR(255) NULL,
  `aba_disponivel_filho` VARCHAR(255) NULL,
  `aba_todos_filho` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- OperacoesVinculacoesTabelas (001_DashboardContexto/src/Contexto/Models/OperacoesVinculacoesTabelas.cs)
CREATE TABLE IF NOT EXISTS `operacoes_vinculacoes_tabelas` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigo_operacoes` INT NOT NULL,
  `codigo_vinculacoes_tabelas` INT NOT NULL,
  `campo_telemetria` INT NULL,
  `tipo` INT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_operacoes_vinculacoes_tabelas_codigo_operacoes` FOREIGN KEY (`codigo_operacoes`) REFERENCES `operacoes` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_operacoes_vinculacoes_tabelas_codigo_vinculacoes_tabelas` FOREIGN KEY (`codigo_vinculacoes_tabelas`) REFERENCES `vinculacoes_tabelas` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Agrupamento (001_DashboardContexto/src/Dashboard.Contexto/Models/Agrupamento.cs)
CREATE TABLE IF NOT EXISTS `agrupamento` (
  `identificador` VARCHAR(255) NOT NULL,
  `codigo` INT NOT NULL,
  `codigo_tipo_telemtria` INT NULL,
  `descricao` VARCHAR(255) NULL,
  `datahora` DATETIME NULL,
  PRIMARY KEY (`identificador`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- VinculacoesRegistros (001_DashboardContexto/src/SIGMA/Dashboard.Contexto/Models/VinculacoesRegistros.cs)
CREATE TABLE IF NOT EXISTS `vinculacoes_registros` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigo_vinculacao` INT NOT NULL,
  `codigo_pai` INT NOT NULL,
  `descricao_pai` VARCHAR(255) NULL,
  `codigo_filho` INT NOT NULL,
  `descricao_filho` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_vinculacoes_registros_codigo_vinculacao` FOREIGN KEY (`codigo_vinculacao`) REFERENCES `vinculacoes_tabelas` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- VeiculosHorimetro (001_DashboardContexto/src/SIGMA/Dashboard.Contexto/Models/VeiculosHorimetro.cs)
CREATE TABLE IF NOT EXISTS `veiculos_horimetro` (
  `codigoveiculo` INT NOT NULL,
  `data` DATETIME NOT NULL,
  `horimetroinicial` INT NOT NULL,
  `horimetrofinal` INT NOT NULL,
  `hodometroinicial` DECIMAL(18,4) NOT NULL,
  `hodometrofinal` DECIMAL(18,4) NOT NULL,
  PRIMARY KEY (`codigoveiculo`, `data`),
  CONSTRAINT `fk_veiculos_horimetro_codigoveiculo` FOREIGN KEY (`codigoveiculo`) REFERENCES `veiculos` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- DistanciaPercorridaDiaVeiculo (001_DashboardContexto/src/Dashboard.Contexto/Models/DistanciaPercorridaDiaVeiculo.cs)
CREATE TABLE IF NOT EXISTS `distancia_percorrida_dia_veiculo` (
  `codigoveiculo` INT NOT NULL,
  `data` DATETIME NOT NULL,
  `distancia` DECIMAL(18,4) NOT NULL,
  PRIMARY KEY (`codigoveiculo`, `data`),
  CONSTRAINT `fk_distancia_percorrida_dia_veiculo_codigoveiculo` FOREIGN KEY (`codigoveiculo`) REFERENCES `veiculos` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- GruposControleVeiculos (001_DashboardContexto/src/Dashboard.Contexto/Models/GruposControleVeiculos.cs)
CREATE TABLE IF NOT EXISTS `grupos_controle_veiculos` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigogrupocontrole` INT NULL,
  `codigoveiculo` INT NULL,
  `codigooperacao` INT NULL,
  `codigoempresa` INT NULL,
  `codigodispositivo` INT NULL,
  `codigooperacoes` INT NULL,
  `codigoalarmes` INT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_grupos_controle_veiculos_codigooperacao` FOREIGN KEY (`codigooperacao`) REFERENCES `operacoes` (`codigo`),
  CONSTRAINT `fk_grupos_controle_veiculos_codigoveiculo` FOREIGN KEY (`codigoveiculo`) REFERENCES `veiculos` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Visitas (001_DashboardContexto/src/SELVEREN/Dashboard.Contexto/Models/Visitas.cs)
CREATE TABLE IF NOT EXISTS `visitas` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `tipo` VARCHAR(255) NULL,
  `codigocliref` INT NOT NULL,
  `codigoveiculo` INT NULL,
  `latitude` INT NULL,
  `longitude` INT NULL,
  `data_entrada` DATETIME NULL,
  `data_saida` DATETIME NULL,
  `descricao` VARCHAR(255) NULL,
  `endereco` VARCHAR(255) NULL,
  `numero` INT NULL,
  `complemento` VARCHAR(255) NULL,
  `cidade` VARCHAR(255) NULL,
  `uf` VARCHAR(255) NULL,
  `bairro` VARCHAR(255) NULL,
  `HODOMETRO` DOUBLE NULL /* raw SQL: SELECT * FROM visitas -> KMVivoMortoVisita.HODOMETRO (double?): FCVKMProdutidoImprodutivo */,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_visitas_codigocliref` FOREIGN KEY (`codigocliref`) REFERENCES `referencias` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_visitas_codigoveiculo` FOREIGN KEY (`codigoveiculo`) REFERENCES `veiculos` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- LinhasTerminaisOriginais (001_DashboardContexto/src/Contexto/Models/LinhasTerminaisOriginais.cs)
CREATE TABLE IF NOT EXISTS `linhas_terminais_originais` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao_linha` VARCHAR(255) NULL,
  `codigo_linhas_tabelas` INT NULL,
  `hora_prevista_chegada` DATETIME NULL,
  `hora_prevista_saida` DATETIME NULL,
  `hora_realizada_chegada` DATETIME NULL,
  `hora_realizada_saida` DATETIME NULL,
  `excluido_operador` VARCHAR(255) NULL,
  `descricao_terminal` VARCHAR(255) NULL,
  `terminal_vigente` VARCHAR(255) NULL,
  `identificador_terminal` VARCHAR(255) NULL,
  `identificador_proximo_terminal` VARCHAR(255) NULL,
  `codigo_grupo_entidade` VARCHAR(255) NULL,
  `identificador_itinerario` VARCHAR(255) NULL,
  `chegada_atrasada` VARCHAR(255) NULL,
  `chegada_adiantada` VARCHAR(255) NULL,
  `diferenca_chegada` VARCHAR(255) NULL,
  `saida_atrasada` VARCHAR(255) NULL,
  `saida_adiantada` VARCHAR(255) NULL,
  `diferenca_saida` VARCHAR(255) NULL,
  `chegada_anulada` VARCHAR(255) NULL,
  `saida_anulada` VARCHAR(255) NULL,
  `linha_tabela_origem` INT NULL,
  `chegada_veiculo` VARCHAR(255) NULL,
  `saida_veiculo` VARCHAR(255) NULL,
  `chegada_reprocesso` VARCHAR(255) NULL,
  `saida_reprocesso` VARCHAR(255) NULL,
  `chegada_suprimida` VARCHAR(255) NULL,
  `saida_suprimida` VARCHAR(255) NULL,
  `chegada_quebra_planejamento` VARCHAR(255) NULL,
  `saida_quebra_planejamento` VARCHAR(255) NULL,
  `chegada_atraso_operacao` VARCHAR(255) NULL,
  `saida_atraso_operacao` VARCHAR(255) NULL,
  `velocidade_media` DECIMAL(18,4) NULL,
  `distancia_enlace` INT NULL,
  `horimetro` INT NULL,
  `hodometro` INT NULL,
  `codigo_veiculo_chegada` INT NULL,
  `codigo_linha` INT NULL,
  `codigo_linha_integracao` INT NULL,
  `identificador_linha` VARCHAR(255) NULL,
  `terminal_avulso` VARCHAR(255) NULL,
  `codigo_operacao` INT NULL,
  `codigo_grupo_linha` INT NULL,
  `desvio` VARCHAR(255) NULL,
  `exportado` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_linhas_terminais_originais_codigo_linhas_tabelas` FOREIGN KEY (`codigo_linhas_tabelas`) REFERENCES `linhas_tabelas_originais` (`codigo`),
  CONSTRAINT `fk_linhas_terminais_originais_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`),
  CONSTRAINT `fk_linhas_terminais_originais_codigo_veiculo_chegada` FOREIGN KEY (`codigo_veiculo_chegada`) REFERENCES `veiculos` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- LinhasTabelasOriginais (001_DashboardContexto/src/Contexto/Models/LinhasTabelasOriginais.cs)
CREATE TABLE IF NOT EXISTS `linhas_tabelas_originais` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigoempresa` INT NULL,
  `codigo_operacao` INT NULL,
  `identificador_linha` VARCHAR(255) NULL,
  `identificador_tabela` VARCHAR(255) NULL,
  `identificador_jornada` VARCHAR(255) NULL,
  `descricao_linha` VARCHAR(255) NULL,
  `data_execucao` DATETIME NULL,
  `data_hora_ativacao` DATETIME NULL,
  `viagens` DECIMAL(18,4) NULL,
  `tipo_veiculo` VARCHAR(255) NULL,
  `data_hora_inicio` DATETIME NULL,
  `codigo_linha` INT NULL,
  `carregado` VARCHAR(255) NULL,
  `status_remocao` VARCHAR(255) NULL,
  `data_hora_fim_realizado` DATETIME NOT NULL,
  `data_hora_fim_previsto` DATETIME NOT NULL,
  `tipo_fim_realizado` INT NULL,
  `atualizado` VARCHAR(255) NULL,
  `data_hora_insercao` DATETIME NOT NULL,
  `datahora_ultimo_historico` DATETIME NOT NULL,
  `codigo_linha_integracao` INT NULL,
  `valido` VARCHAR(255) NULL,
  `exportado` VARCHAR(255) NULL,
  `datahora_ultimo_historico_envio` DATETIME NOT NULL,
  `viagens_previstas_real` DECIMAL(18,4) NULL,
  `viagens_realizadas` DECIMAL(18,4) NULL,
  `viagens_naorealizadas` DECIMAL(18,4) NULL,
  `tempo_real_previsto` DECIMAL(18,4) NOT NULL,
  `tempo_real_realizado` DECIMAL(18,4) NOT NULL,
  `status_viagem` VARCHAR(255) NULL,
  `cancelado` VARCHAR(255) NULL,
  `troca` VARCHAR(255) NULL,
  `foi_substituido` VARCHAR(255) NULL,
  `tem_pai` VARCHAR(255) NULL,
  `finalizado` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_linhas_tabelas_originais_codigo_operacao` FOREIGN KEY (`codigo_operacao`) REFERENCES `operacoes` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- LoginMotoristas (001_DashboardContexto/src/Contexto/Models/LoginMotoristas.cs)
CREATE TABLE IF NOT EXISTS `login_motoristas` (
  `motorista` VARCHAR(255) NOT NULL,
  `datalogin` DATETIME NOT NULL,
  `codigoveiculo` INT NOT NULL,
  `codigoempresa` INT NULL,
  `datalogout` DATETIME NULL,
  PRIMARY KEY (`motorista`, `datalogin`, `codigoveiculo`),
  CONSTRAINT `fk_login_motoristas_codigoveiculo` FOREIGN KEY (`codigoveiculo`) REFERENCES `veiculos` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_login_motoristas_motorista_codigoempresa` FOREIGN KEY (`motorista`, `codigoempresa`) REFERENCES `motoristas` (`codigo`, `codigoempresa`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Configuracoes (001_DashboardContexto/src/Dashboard.Contexto/Models/Configuracoes.cs)
CREATE TABLE IF NOT EXISTS `configuracoes` (
  `codigoempresa` INT NOT NULL AUTO_INCREMENT,
  `editor_RD` TEXT NULL,
  PRIMARY KEY (`codigoempresa`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ConfiguracoesTelemetria (001_DashboardContexto/src/Dashboard.Contexto/Models/ConfiguracoesTelemetria.cs)
CREATE TABLE IF NOT EXISTS `configuracao_telemetria` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigoempresa` INT NOT NULL,
  `descricao` VARCHAR(255) NULL,
  `ativo` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- GCEPTPeriodos (001_DashboardContexto/src/Dashboard.Contexto/Models/GCEPTPeriodos.cs)
CREATE TABLE IF NOT EXISTS `gcept_periodos` (
  `Id` INT NOT NULL AUTO_INCREMENT,
  `Nome` VARCHAR(255) NULL,
  `DataInicio` DATETIME NOT NULL,
  `DataFim` DATETIME NOT NULL,
  `Ativo` TINYINT(1) NOT NULL,
  `EmpresaId` INT NOT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- GCEPTParticipantes (001_DashboardContexto/src/Dashboard.Contexto/Models/GCEPTParticipantes.cs)
CREATE TABLE IF NOT EXISTS `gcept_participantes` (
  `Id` INT NOT NULL AUTO_INCREMENT,
  `PeriodoId` INT NOT NULL,
  `MotoristaId` INT NOT NULL,
  `MatriculaMotorista` VARCHAR(255) NULL,
  `EmpresaId` INT NOT NULL,
  `Ativo` TINYINT(1) NOT NULL,
  `EliminadoRegra` TINYINT(1) NOT NULL,
  `TotalAcrescimos` DOUBLE NOT NULL,
  `TotalDescontos` DOUBLE NOT NULL,
  `Pontuacao` DOUBLE NOT NULL,
  `HorasTrabalho` DOUBLE NOT NULL,
  `QuantidadeConvocacoes` DOUBLE NOT NULL,
  `QuantidadeAlarmes` DOUBLE NOT NULL,
  PRIMARY KEY (`Id`),
  CONSTRAINT `fk_gcept_participantes_periodoid` FOREIGN KEY (`PeriodoId`) REFERENCES `gcept_periodos` (`Id`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- GCEPTCriterioDesempate (001_DashboardContexto/src/Dashboard.Contexto/Models/GCEPTCriterioDesempate.cs)
CREATE TABLE IF NOT EXISTS `gcept_criteriodesempate` (
  `Id` INT NOT NULL AUTO_INCREMENT,
  `Descricao` VARCHAR(255) NULL,
  `Ordem` INT NOT NULL,
  `Ativo` INT NOT NULL,
  PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- LinhasTabelasVeiculos (001_DashboardContexto/src/Contexto/Models/LinhasTabelasVeiculos.cs)
CREATE TABLE IF NOT EXISTS `linhas_tabelas_veiculos` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigo_veiculo` INT NULL,
  `identificador_veiculo` VARCHAR(255) NULL,
  `codigo_linha_tabela` INT NOT NULL,
  `data_hora_inicio` DATETIME NULL,
  `data_hora_fim` DATETIME NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_linhas_tabelas_veiculos_codigo_linha_tabela` FOREIGN KEY (`codigo_linha_tabela`) REFERENCES `linhas_tabelas` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_linhas_tabelas_veiculos_codigo_veiculo` FOREIGN KEY (`codigo_veiculo`) REFERENCES `veiculos` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- LinhasMotoristas (001_DashboardContexto/src/Contexto/Models/LinhasMotoristas.cs)
CREATE TABLE IF NOT EXISTS `linhas_motoristas` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigo_linhas_tabelas` INT NOT NULL,
  `identificador_motorista` VARCHAR(255) NULL,
  `entrada_prevista` DATETIME NOT NULL,
  `descricao_motorista` VARCHAR(255) NULL,
  `saida_prevista` DATETIME NOT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_linhas_motoristas_codigo_linhas_tabelas` FOREIGN KEY (`codigo_linhas_tabelas`) REFERENCES `linhas_tabelas` (`codigo`) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- VeiculosParametros (001_DashboardContexto/src/SIGMA/Dashboard.Contexto/Models/VeiculosParametros.cs)
CREATE TABLE IF NOT EXISTS `veiculos_parametros` (
  `codigo_veiculo` INT NOT NULL AUTO_INCREMENT,
  `giro1` INT NOT NULL,
  `giro2` INT NOT NULL,
  `giro3` INT NOT NULL,
  `giro4` INT NOT NULL,
  `giro5` INT NOT NULL,
  PRIMARY KEY (`codigo_veiculo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- LinhasEnlaces (001_DashboardContexto/src/Contexto/Models/LinhasEnlaces.cs)
CREATE TABLE IF NOT EXISTS `linhas_enlaces` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigolinha` INT NULL,
  `codigogrupoentidadeini` INT NULL,
  `codigogrupoentidadefim` INT NULL,
  `identificador` VARCHAR(255) NULL,
  `descricao` VARCHAR(255) NULL,
  `distanciatotal` INT NULL,
  `apagado` VARCHAR(255) NULL,
  `tolerancia_cheg_adiantada` DATETIME NULL,
  `tolerancia_cheg_atrasada` DATETIME NULL,
  `tolerancia_saida_adiantada` DATETIME NULL,
  `tolerancia_saida_atrasada` DATETIME NULL,
  `distancia_afastamento` INT NULL,
  `compressao_entrada_ativa` INT NULL,
  `compressao_entrada_inativa` INT NULL,
  `compressao_saida` INT NULL,
  `terminal_saida` INT NULL,
  `vigencia_de` DATETIME NULL,
  `vigencia_ate` DATETIME NULL,
  `identificador_guid` VARCHAR(255) NULL,
  `plataforma` VARCHAR(255) NULL,
  `ativo` VARCHAR(255) NULL,
  `data_finalizado` DATETIME NULL,
  `codigo_usuario` INT NULL,
  `compressao_entrada` INT NULL,
  `num_pacotes_acumular_tempo_r` INT NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Empresas (001_DashboardContexto/src/Dashboard.Contexto/Models/Empresas.cs)
CREATE TABLE IF NOT EXISTS `empresas` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  `apelido` VARCHAR(255) NULL,
  `chavegoogle` VARCHAR(255) NULL,
  `bus_tolerancia_cheg_adiantada` TIME NOT NULL,
  `bus_tolerancia_cheg_atrasada` TIME NOT NULL,
  `bus_tolerancia_saida_adiantada` TIME NOT NULL,
  `bus_tolerancia_saida_atrasada` TIME NOT NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesOperacao (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesOperacao.cs)
CREATE TABLE IF NOT EXISTS `alarmesoperacao` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigolinha` INT NOT NULL,
  `codigoempresa` INT NOT NULL,
  `codigo_operacao` INT NOT NULL,
  `codigoveiculo` INT NOT NULL,
  `codigotipoalarme` INT NOT NULL,
  `codigostatus` INT NOT NULL,
  `codigodescricao` INT NOT NULL,
  `codigotratamento` INT NOT NULL,
  `data` DATETIME NOT NULL,
  `data_fim` DATETIME NOT NULL,
  `dataoperacao` DATETIME NOT NULL,
  `estornado` VARCHAR(255) NULL,
  `codigousuario` INT NOT NULL,
  `nomeusurio` VARCHAR(255) NULL,
  `regra_origem` INT NOT NULL,
  `codigojustificativa` INT NOT NULL,
  `minerado` VARCHAR(255) NULL,
  `motorista` VARCHAR(255) NULL,
  `parcial` VARCHAR(255) NULL,
  `eventosincronizado` VARCHAR(255) NULL,
  `codigoevento` INT NOT NULL,
  `eventoconcatenado` VARCHAR(255) NULL,
  `identificadorevento` VARCHAR(255) NULL,
  `codigotipodispositivo` INT NOT NULL,
  `naotelemetria` VARCHAR(255) NULL,
  `agrupamento1` VARCHAR(255) NULL,
  `agrupamento2` VARCHAR(255) NULL,
  `codigo_operacao_old` INT NOT NULL,
  `motorista_old` VARCHAR(255) NULL,
  `agrupamento1_old` VARCHAR(255) NULL,
  `agrupamento2_old` VARCHAR(255) NULL,
  `codigoterminal` INT NOT NULL,
  `mineradocco` VARCHAR(255) NULL,
  `informacaoadicional` TEXT NULL,
  `latitude` INT NOT NULL,
  `longitude` INT NOT NULL,
  `codigo_alarme_origem` INT NOT NULL,
  `naotelemetria_old` VARCHAR(255) NULL,
  `codigotratamento_old` INT NOT NULL,
  `estornado_old` VARCHAR(255) NULL,
  `hodometro` DECIMAL(18,4) NOT NULL,
  `hodometro_fim` DECIMAL(18,4) NOT NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesJustificativas (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesJustificativas.cs)
CREATE TABLE IF NOT EXISTS `alarmes_justificativas` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TratamentoAlarmeOperacao (001_DashboardContexto/src/SELVEREN/Dashboard.Contexto/Models/TratamentoAlarmeOperacao.cs)
CREATE TABLE IF NOT EXISTS `tratamentoalarmeoperacao` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `descricao` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ConfiguracaoMineracao (001_DashboardContexto/src/Dashboard.Contexto/Models/ConfiguracaoMineracao.cs)
CREATE TABLE IF NOT EXISTS `configuracao_mineiracao` (
  `operacaocomoempresa` VARCHAR(255) NOT NULL,
  PRIMARY KEY (`operacaocomoempresa`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ViagemColetaOcupacao (001_DashboardContexto/src/SELVEREN/Dashboard.Contexto/Models/ViagemColetaOcupacao.cs)
CREATE TABLE IF NOT EXISTS `viagem_coleta_ocupacao` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGO_SETOR` INT NOT NULL,
  `CODIGO_VEICULO` INT NOT NULL,
  `DATA_INICIO` DATETIME NULL,
  `DATA_FIM` DATETIME NULL,
  `OCUPACAO_INICIO` INT NOT NULL,
  `OCUPACAO_FIM` INT NOT NULL,
  `CUMPRIMENTO_INICIO` INT NOT NULL,
  `CUMPRIMENTO_FIM` INT NOT NULL,
  `DATA_EXECUCAO` DATETIME NOT NULL,
  PRIMARY KEY (`CODIGO`),
  CONSTRAINT `fk_viagem_coleta_ocupacao_codigo_setor` FOREIGN KEY (`CODIGO_SETOR`) REFERENCES `setores` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- AlarmesIdentificadores (001_DashboardContexto/src/Dashboard.Contexto/Models/AlarmesIdentificadores.cs)  [not a DbSet: reached through navigation properties]
CREATE TABLE IF NOT EXISTS `alarmes_identificadores` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `identificador` VARCHAR(255) NULL,
  `descricao` VARCHAR(255) NULL,
  `codigotipodispositivo` INT NULL,
  `sensor` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TarefasApontamentosFotos (001_DashboardContexto/src/Dashboard.Contexto/Models/TarefasApontamentosFotos.cs)  [not a DbSet: reached through navigation properties]
CREATE TABLE IF NOT EXISTS `tarefas_apontamentos_fotos` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `data` DATETIME NOT NULL,
  `latitude` INT NOT NULL,
  `longitude` INT NOT NULL,
  `endereco` VARCHAR(255) NULL,
  `codigo_tipo_servico` INT NULL,
  `codigo_sub_tipo_servico` INT NULL,
  `codigo_apontamento_tarefa` INT NOT NULL,
  `codigo_tarefa` INT NOT NULL,
  `url` TEXT NULL,
  `tarefa_fechada` INT NOT NULL,
  PRIMARY KEY (`codigo`),
  CONSTRAINT `fk_tarefas_apontamentos_fotos_codigo_apontamento_tarefa` FOREIGN KEY (`codigo_apontamento_tarefa`) REFERENCES `tarefas_apontamentos` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_apontamentos_fotos_codigo_sub_tipo_servico` FOREIGN KEY (`codigo_sub_tipo_servico`) REFERENCES `selveren_sub_tipo_servico` (`codigo`),
  CONSTRAINT `fk_tarefas_apontamentos_fotos_codigo_tarefa` FOREIGN KEY (`codigo_tarefa`) REFERENCES `tarefas` (`codigo`) ON DELETE CASCADE,
  CONSTRAINT `fk_tarefas_apontamentos_fotos_codigo_tipo_servico` FOREIGN KEY (`codigo_tipo_servico`) REFERENCES `selveren_tipo_servico` (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Usuarios (001_DashboardContexto/src/SIGMA/Dashboard.Contexto/Models/Usuarios.cs)  [not a DbSet: reached through navigation properties]
CREATE TABLE IF NOT EXISTS `usuarios` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `NOME` VARCHAR(255) NULL,
  `SENHA` VARCHAR(255) NULL,
  `APAGADO` VARCHAR(255) NULL,
  `NIVEL_ACESSO` INT NULL,
  `CODIGOEMPRESA` INT NULL,
  `CODIGOTIPOUSUARIO` INT NULL,
  `USUARIO_DATASUL` VARCHAR(255) NULL,
  `SENHA_DATASUL` VARCHAR(255) NULL,
  `VISUALIZA_MSG_SETORES` VARCHAR(255) NULL,
  `VISUALIZA_MSG_CHAT` VARCHAR(255) NULL,
  `VISUALIZA_ALARMES_VEICULOS` VARCHAR(255) NULL,
  `EMAIL` VARCHAR(255) NULL,
  `BLOQUEIO_ACESSO` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ============================ Part 2: tables read only through Database.SqlQuery ============================

-- read by: ContestacaoAnalitico, ContestacaoAnaliticoPrefeitura, ContestacaoSintetico, ContestacaoTempoAvaliacaoResposta, ContestacaoResumoAvaliacao, ContestacaoEvolucaoMensal, ContestacaoPontosJustificados (DTO contestacaoDados)
CREATE TABLE IF NOT EXISTS `contestacao` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGO_USUARIO` INT NULL,
  `CODIGO_SETOR` INT NULL,
  `DATA_COLETA` DATETIME NULL,
  `DATA_CADASTRO` DATETIME NULL,
  `STATUS_CONTESTACAO` INT NULL,
  PRIMARY KEY (`CODIGO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: ch.* -> contestacaoHistoricoDados: ContestacaoAnalitico, ContestacaoAnaliticoPrefeitura, ContestacaoTempoAvaliacaoResposta; ContestacaoPontosJustificados
CREATE TABLE IF NOT EXISTS `contestacao_historico` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGO_CONTESTACAO` INT NOT NULL,
  `DATA_CADASTRO` DATETIME NOT NULL,
  `CODIGO_USUARIO` INT NOT NULL,
  `JUSTIFICATIVA` INT NULL,
  `OBSERVACAO` TEXT NULL,
  `RESPONSAVEL` VARCHAR(255) NULL,
  `OPERADOR` VARCHAR(255) NULL,
  PRIMARY KEY (`CODIGO`),
  KEY `ix_contestacao_historico_codigo_contestacao` (`CODIGO_CONTESTACAO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: ContestacaoPontosJustificados (DTO contestacaoDadosTrecho)
CREATE TABLE IF NOT EXISTS `contestacao_trecho` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `ENDERECO` VARCHAR(255) NULL,
  PRIMARY KEY (`CODIGO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: ContestacaoPontosJustificados (DTO contestacaoDadosTrecho)
CREATE TABLE IF NOT EXISTS `contestacao_hist_trecho` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGO_HISTORICO` INT NOT NULL,
  `CODIGO_CONT_TRECHO` INT NOT NULL,
  `JUSTIFICATIVA` INT NULL,
  `OBSERVACAO` TEXT NULL,
  PRIMARY KEY (`CODIGO`),
  KEY `ix_contestacao_hist_trecho_codigo_historico` (`CODIGO_HISTORICO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: c.* -> Convocacoes: ConvocacoesService (must not hold IDENTIFICADOR/DESCRICAO/PLACA: they come unqualified from veiculos)
CREATE TABLE IF NOT EXISTS `convocacoes_motoristas` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGO_CONVOCACAO` INT NOT NULL,
  `CODIGO_ALARME` INT NOT NULL,
  `STATUS_CONVOCACAO` VARCHAR(255) NULL,
  `DATA_ALARME` DATETIME NOT NULL,
  `LATITUDE` INT NULL,
  `LONGITUDE` INT NULL,
  `CODIGO_VEICULO` INT NOT NULL,
  `MATRICULA_MOTORISTA` VARCHAR(255) NULL,
  `NOME_MOTORISTA` VARCHAR(255) NULL,
  `DESCRICAO_ALARME` VARCHAR(255) NULL,
  `CODIGO_FCV` INT NULL,
  `DESCRICAO_TERMINAL` VARCHAR(255) NULL,
  `ENLACE` VARCHAR(255) NULL,
  `VELOCIDADE` INT NULL,
  `TIPO_ALARME` VARCHAR(255) NULL,
  `INFORMACOES_ADICIONAIS` TEXT NULL,
  `REINCIDENTE` INT NULL,
  `DATA_PRIMEIRA_CHAMADA` DATETIME NULL,
  `DATA_SEGUNDA_CHAMADA` DATETIME NULL,
  `DATA_TERCEIRA_CHAMADA` DATETIME NULL,
  `DATA_COMPARECIMENTO` DATETIME NULL,
  `OBSERVACAO` TEXT NULL,
  `PROVIDENCIA_TOMADA` TEXT NULL,
  `DATA_ABERTURA` DATETIME NULL,
  PRIMARY KEY (`CODIGO`),
  KEY `ix_convocacoes_motoristas_data_alarme` (`DATA_ALARME`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: HistoricoxHodometro, MapaDeProducao, TelemetriaPorHora (gc.CODIGO, gc.DESCRICAO, gc.APAGADO, gc.CODIGOEMPRESA)
CREATE TABLE IF NOT EXISTS `grupos_controle` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `DESCRICAO` VARCHAR(255) NULL,
  `APAGADO` VARCHAR(255) NULL,
  `CODIGOEMPRESA` INT NULL,
  PRIMARY KEY (`CODIGO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: HistoricoxHodometro(Agrupado), Convocacoes, FCVKMProdutidoImprodutivo (vo.CODIGOVEICULO, vo.CODIGOOPERACOES); CODIGO added as key
CREATE TABLE IF NOT EXISTS `veiculos_operacoes` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGOVEICULO` INT NOT NULL,
  `CODIGOOPERACOES` INT NOT NULL,
  PRIMARY KEY (`CODIGO`),
  KEY `ix_veiculos_operacoes_codigoveiculo` (`CODIGOVEICULO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: SELECT * ... WHERE CODIGOVEICULO = -> VeiculoFaixa: TelemetriaPorHora
CREATE TABLE IF NOT EXISTS `veiculos_parametros_telemetria` (
  `CODIGOVEICULO` INT NOT NULL,
  `GIRO1` INT NOT NULL,
  `GIRO2` INT NOT NULL,
  `GIRO3` INT NOT NULL,
  `GIRO4` INT NOT NULL,
  `GIRO5` INT NOT NULL,
  PRIMARY KEY (`CODIGOVEICULO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: SqlQuery<int>(SELECT MEDIA ... WHERE DATA = 'yyyy-MM-dd' AND IDENTIFICADOR_LINHA = @p0 AND PICO = n): FCVPontualidadeLinhaVeiculo
CREATE TABLE IF NOT EXISTS `linhas_picos_atraso` (
  `DATA` DATE NOT NULL,
  `IDENTIFICADOR_LINHA` VARCHAR(255) NOT NULL,
  `PICO` INT NOT NULL,
  `MEDIA` INT NOT NULL,
  PRIMARY KEY (`DATA`, `IDENTIFICADOR_LINHA`, `PICO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: TacografoDigital (DTO Historico; the service writes Firebird-style ||)
CREATE TABLE IF NOT EXISTS `rastreamento_historico` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGOVEICULO` INT NOT NULL,
  `DATAHORA` DATETIME NOT NULL,
  `VELOCIDADE` INT NOT NULL,
  PRIMARY KEY (`CODIGO`),
  KEY `ix_rastreamento_historico_codigoveiculo_datahora` (`CODIGOVEICULO`, `DATAHORA`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: RotasPlanejadasGeoCode (ms.codigo, ms.descricao)
CREATE TABLE IF NOT EXISTS `macrosetores` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `DESCRICAO` VARCHAR(255) NULL,
  PRIMARY KEY (`CODIGO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: RotasExecutasComEndereco, RotasPlanejadasGeoCode; columns of Models/SetoresRotas.cs ([Table("setores_rotas")], not a DbSet)
CREATE TABLE IF NOT EXISTS `setores_rotas` (
  `codigo` INT NOT NULL AUTO_INCREMENT,
  `codigosetor` INT NULL,
  `descricao` VARCHAR(255) NULL,
  `apelido` VARCHAR(255) NULL,
  `tipo` VARCHAR(255) NULL,
  `apagado` VARCHAR(255) NULL,
  `ativo` VARCHAR(255) NULL,
  PRIMARY KEY (`codigo`),
  KEY `ix_setores_rotas_codigosetor` (`codigosetor`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: RotasPlanejadasGeoCode (DTO SetoresRotasTrechosFirebird)
CREATE TABLE IF NOT EXISTS `setores_rotas_trechos` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGOROTA` INT NOT NULL,
  `SEQUENCIA` VARCHAR(255) NULL,
  `RUA` VARCHAR(255) NULL,
  `TRANSVERSAL_INICIO` VARCHAR(255) NULL,
  `TRANSVERSAL_FIM` VARCHAR(255) NULL,
  `DISTANCIA` INT NOT NULL,
  `INSTRUCAO` VARCHAR(255) NULL,
  `TIPO` VARCHAR(255) NULL,
  PRIMARY KEY (`CODIGO`),
  KEY `ix_setores_rotas_trechos_codigorota` (`CODIGOROTA`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: RotasPlanejadasGeoCode (srp.codigotrecho, srp.latitude, srp.longitude -> long?)
CREATE TABLE IF NOT EXISTS `setores_rotas_pacman` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGOTRECHO` INT NOT NULL,
  `LATITUDE` BIGINT NULL,
  `LONGITUDE` BIGINT NULL,
  PRIMARY KEY (`CODIGO`),
  KEY `ix_setores_rotas_pacman_codigotrecho` (`CODIGOTRECHO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: RotasPlanejadasGeoCode (rti.codigo = '0' || srt.instrucao: a string code)
CREATE TABLE IF NOT EXISTS `rotas_trechos_instrucoes` (
  `CODIGO` VARCHAR(255) NOT NULL,
  `DESCRICAO` VARCHAR(255) NULL,
  PRIMARY KEY (`CODIGO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: RotasExecutasComEndereco (SC.CODIGOSETOR, SC.CODIGOROTA, SC.DATA_CUMPRIMENTO = 'yyyy-MM-dd')
CREATE TABLE IF NOT EXISTS `setores_cumprimento` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGOSETOR` INT NOT NULL,
  `CODIGOROTA` INT NOT NULL,
  `DATA_CUMPRIMENTO` DATE NOT NULL,
  PRIMARY KEY (`CODIGO`),
  KEY `ix_setores_cumprimento_data_cumprimento_codigosetor` (`DATA_CUMPRIMENTO`, `CODIGOSETOR`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- read by: RotasExecutasComEndereco (SCP.* -> RotasExecutadaComEnderecoDados)
CREATE TABLE IF NOT EXISTS `setores_cumprimento_pacman` (
  `CODIGO` INT NOT NULL AUTO_INCREMENT,
  `CODIGOCUMPRIMENTO` INT NOT NULL,
  `ORDEM_CUMPRIDO` INT NOT NULL,
  `DATAHORA` DATETIME NULL,
  `LATITUDE` BIGINT NOT NULL,
  `LONGITUDE` BIGINT NOT NULL,
  PRIMARY KEY (`CODIGO`),
  KEY `ix_setores_cumprimento_pacman_codigocumprimento` (`CODIGOCUMPRIMENTO`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

SET FOREIGN_KEY_CHECKS = 1;
