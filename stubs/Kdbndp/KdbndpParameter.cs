// Stand-in for Kingbase's ADO.NET provider (namespace Kdbndp), which no package registry
// serves: only the parameter type that KingbaseDAL builds. KingbaseES is PostgreSQL's kin,
// so the parameter is Npgsql's, handed on through the FreeSql stand-in.
using System;
using Npgsql;

namespace Kdbndp
{
    public class KdbndpParameter : NpgsqlParameter
    {
        public KdbndpParameter(string parameterName, object value) : base(parameterName, value ?? DBNull.Value) { }
    }
}
