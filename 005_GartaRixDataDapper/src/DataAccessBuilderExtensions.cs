/*
 * Registers Dapper as the data access back end. The JSON serializer must already be registered: it
 * is resolved from a service provider built on the spot, and without one an exception stops the
 * setup. After that the engine is initialised and both repository shapes are registered as open
 * generic types.
 */
using System;
using DapperExtensions.Sql;
using GartaRix.Serialization;
using Microsoft.Extensions.DependencyInjection;

namespace GartaRix.Data.Dapper
{
    public static class DataAccessBuilderExtensions
    {
        public static DataAccessBuilder AddDapper(this DataAccessBuilder builder, Action<DapperRepositoryOptions> optionsBuilder, ISqlDialect sqlDialect = null)
        {
            builder.Services.Configure(optionsBuilder);

            // Every DapperQueryHandler<T> request resolves to a single
            // DapperCommandQueryHandler<T> for that T.
            builder.Services.AddSingleton(typeof(DapperQueryHandler<>), typeof(DapperCommandQueryHandler<>));

            var jsonSerializer = builder.Services.BuildServiceProvider().GetService<IJsonSerializer>() ?? throw new Exception("A json serializer must be registered in order to register Dapper");
            DapperEngine.Init(jsonSerializer, sqlDialect);

            return builder.AddRepository(typeof(DapperRepository<>), typeof(DapperRepository<,>));
        }
    }
}
