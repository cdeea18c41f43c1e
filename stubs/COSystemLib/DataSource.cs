// Stand-in for COSystemLib.DataSource, the maker's SQL Server access class, and for SQL Server itself:
// it runs the T-SQL batches that ActivityManagementLib builds on an SQLite file, on one connection a call.
// ScriptDom splits each batch into statements; the T-SQL forms that the library and its schema use are
// mapped to SQLite's, variables and parameters are bound as SQLite parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using COSystemLib.Base;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace COSystemLib
{
    public static class DataSource
    {
        /// <summary>The setting that names the SQLite file; without it, COSystemLib.db in the working folder.</summary>
        public const string FileSetting = "COSYSTEMLIB_DB";

        public static ReturnCode Query(string sql, ParameterList parms, DataTable dt)
        {
            return Run(sql, parms, null, tables => { if (tables.Count > 0) dt.Merge(tables[0]); });
        }

        public static ReturnCode Query(string sql, DataSet ds)
        {
            return Run(sql, null, null, tables => tables.ForEach(t => ds.Tables.Add(t)));
        }

        public static ReturnCode Execute(string sql, ParameterList parms)
        {
            return Run(sql, parms, null, null);
        }

        public static ReturnCode RunProc(string procName, ParameterList parms)
        {
            return Run(null, parms, procName, null);
        }

        private static ReturnCode Run(string sql, ParameterList parms, string procName, Action<List<DataTable>> take)
        {
            ReturnCode code = new ReturnCode();
            List<DataTable> tables = new List<DataTable>();
            Dictionary<string, object> vars = new Dictionary<string, object>(parms?.Values ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            try
            {
                string file = Environment.GetEnvironmentVariable(FileSetting) ?? "COSystemLib.db";
                using SqliteConnection conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
                conn.Open();
                // This stub returns DateTime.Now, which Microsoft.Data.Sqlite stores as text,
                // whereas SQL Server's getdate gives a datetime value.
                conn.CreateFunction("getdate", () => DateTime.Now);
                if (procName != null)
                {
                    Dictionary<string, object> name = new Dictionary<string, object> { ["@Name"] = procName };
                    sql = Command(conn, "select Body from COSystemLib_Procedure where Name = @name", name).ExecuteScalar() as string
                        ?? throw new InvalidOperationException("Could not find stored procedure '" + procName + "'.");
                }
                if (string.IsNullOrEmpty(sql))
                {
                    // as with SqlCommand, an empty command text is an error
                    throw new InvalidOperationException("The command text has not been set.");
                }
                TSqlScript script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(sql), out IList<ParseError> errors);
                if (errors.Count > 0)
                {
                    throw new InvalidOperationException("Line " + errors[0].Line + ": " + errors[0].Message);
                }
                foreach (TSqlStatement statement in script.Batches.SelectMany(b => b.Statements))
                {
                    Run(conn, statement, vars, tables);
                }
                take?.Invoke(tables);
            }
            catch (Exception e)
            {
                code.Code = -1;
                code.Summary = e.Message;
            }
            return code;
        }

        private static void Run(SqliteConnection conn, TSqlStatement statement, Dictionary<string, object> vars, List<DataTable> tables)
        {
            switch (statement)
            {
                case BeginEndBlockStatement block:
                    foreach (TSqlStatement inner in block.StatementList.Statements)
                    {
                        Run(conn, inner, vars, tables);
                    }
                    return;
                case DeclareVariableStatement declare:
                    foreach (DeclareVariableElement variable in declare.Declarations)
                    {
                        vars[variable.VariableName.Value] = DBNull.Value;
                    }
                    return;
                case CreateProcedureStatement proc:
                    // kept in the database as T-SQL; RunProc parses and runs it with the parameters bound
                    IList<TSqlStatement> body = proc.StatementList.Statements;
                    string text = string.Concat(Enumerable.Range(body[0].FirstTokenIndex, body.Last().LastTokenIndex - body[0].FirstTokenIndex + 1)
                        .Select(i => proc.ScriptTokenStream[i].Text));
                    Command(conn, "create table if not exists COSystemLib_Procedure (Name text primary key, Body text)", vars).ExecuteNonQuery();
                    Command(conn, "insert or replace into COSystemLib_Procedure values (@name, @body)", new Dictionary<string, object>
                    {
                        ["@Name"] = proc.ProcedureReference.Name.BaseIdentifier.Value,
                        ["@Body"] = text
                    }).ExecuteNonQuery();
                    return;
                case SelectStatement { QueryExpression: QuerySpecification query } when query.SelectElements[0] is SelectSetVariable:
                    // select @x = ..., @y = ... from ...: no result set; the last row's values go to the variables
                    List<SelectSetVariable> sets = query.SelectElements.Cast<SelectSetVariable>().ToList();
                    string sql = Sql(statement, statement.FirstTokenIndex, sets[0].FirstTokenIndex - 1)
                        + string.Join(",", sets.Select(s => Sql(s, s.Expression.FirstTokenIndex, s.Expression.LastTokenIndex)))
                        + Sql(statement, sets.Last().LastTokenIndex + 1, statement.LastTokenIndex);
                    using (SqliteDataReader reader = Command(conn, sql, vars).ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            for (int i = 0; i < sets.Count; i++)
                            {
                                vars[sets[i].Variable.Name] = reader.GetValue(i);
                            }
                        }
                    }
                    return;
            }

            using (SqliteDataReader reader = Command(conn, Sql(statement, statement.FirstTokenIndex, statement.LastTokenIndex), vars).ExecuteReader())
            {
                if (reader.FieldCount == 0)
                {
                    return;
                }
                DataTable table = new DataTable();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i), typeof(object));
                }
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    table.Rows.Add(row);
                }
                tables.Add(table);
            }
        }

        /// <summary>The SQLite text of tokens first to last of a T-SQL statement.</summary>
        private static string Sql(TSqlFragment fragment, int first, int last)
        {
            List<string> parts = new List<string>();
            for (int i = first; i <= last; i++)
            {
                TSqlParserToken token = fragment.ScriptTokenStream[i];
                string text = token.Text;
                if (token.TokenType == TSqlTokenType.Identity)
                {
                    // bigint identity(1,1) becomes integer, SQLite's own key that numbers its rows
                    while (fragment.ScriptTokenStream[i].TokenType != TSqlTokenType.RightParenthesis)
                    {
                        i++;
                    }
                    // When the column is also the primary key, SQLite numbers it as its rowid.
                    // That rowid may give out again the number of a deleted highest row, which a
                    // SQL Server identity does not do. The seed and step inside the parentheses
                    // are skipped, so numbering always starts at 1 and steps by 1.
                    parts[parts.FindLastIndex(p => p.Trim().Length > 0)] = "integer";
                    continue;
                }
                if (token.TokenType == TSqlTokenType.Variable)
                {
                    // changes() counts only the rows changed by the last insert, update or delete.
                    // SQL Server's @@ROWCOUNT also counts the rows a select returned or assigned,
                    // so reading @@rowcount after a select gives a different value in this stub.
                    text = text.Equals("@@rowcount", StringComparison.OrdinalIgnoreCase) ? "changes()" : text.ToLowerInvariant();
                }
                else if (text.Equals("SCOPE_IDENTITY", StringComparison.OrdinalIgnoreCase))
                {
                    text = "last_insert_rowid";
                }
                else if (text.Equals("ISNULL", StringComparison.OrdinalIgnoreCase))
                {
                    text = "ifnull";
                }
                parts.Add(text);
            }
            return string.Concat(parts);
        }

        /// <summary>A command whose T-SQL variables (written in lower case by Sql) are bound from vars.</summary>
        private static SqliteCommand Command(SqliteConnection conn, string sql, Dictionary<string, object> vars)
        {
            SqliteCommand command = new SqliteCommand(sql, conn);
            foreach (KeyValuePair<string, object> variable in vars)
            {
                command.Parameters.AddWithValue(variable.Key.ToLowerInvariant(), variable.Value);
            }
            return command;
        }
    }
}
