/*
 * Generates SQL Server migration SQL as the base generator does, except that insert, update and
 * delete data operations get a model that knows their table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Update;

namespace BririNia.Persistence.Utility;

// The migrations carry no target model (no Designer file holds one), so their data operations
// take the tables and column types they write from CertContext's model.
public sealed class CertContextMigrationsSqlGenerator(
    MigrationsSqlGeneratorDependencies dependencies,
    ICommandBatchPreparer commandBatchPreparer)
    : SqlServerMigrationsSqlGenerator(dependencies, commandBatchPreparer)
{
    /// <summary>
    /// All three data operations go through ModelFor; other operations keep the base behaviour
    /// unchanged.
    /// </summary>
    protected override void Generate(
        InsertDataOperation operation,
        IModel? model,
        MigrationCommandListBuilder builder,
        bool terminate = true)
        => base.Generate(operation, ModelFor(operation.Table, operation.Schema, model), builder, terminate);

    protected override void Generate(UpdateDataOperation operation, IModel? model, MigrationCommandListBuilder builder)
        => base.Generate(operation, ModelFor(operation.Table, operation.Schema, model), builder);

    protected override void Generate(DeleteDataOperation operation, IModel? model, MigrationCommandListBuilder builder)
        => base.Generate(operation, ModelFor(operation.Table, operation.Schema, model), builder);

    /// <summary>
    /// Keeps the given model when its relational model has the table by name and schema. When the
    /// model is null or lacks the table, it takes the current context's design-time model, whose
    /// column types then shape the generated SQL.
    /// </summary>
    private IModel? ModelFor(string table, string? schema, IModel? model)
        => model?.GetRelationalModel().FindTable(table, schema) is null
            ? Dependencies.CurrentContext.Context.GetService<IDesignTimeModel>().Model
            : model;
}
