/*
 * Builds delegates at run time that call Oracle stored procedures, or SQL text, through an
 * IDbTransaction passed as each delegate's first argument. A delegate type that returns
 * IEnumerable<T> gets a collectible dynamic assembly with two classes: an item class that
 * implements T, and an enumerator class whose first MoveNext runs the command and whose every call
 * reads one row. Any other return type gets a method that runs ExecuteNonQuery and copies output
 * and return values back. Descriptors looked up by .NET type decide how parameters are set up and
 * how values are converted. Every path writes >>> and <<< lines to Trace.
 */
using static Dalrazo.Rf.Objetos.Funcion;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.OleDb;
using Dalrazo.Rf.Objetos.Bd.Sentencias;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Oracle.ManagedDataAccess.Client;
using NombreAttribute = Dalrazo.Rf.Objetos.NombreAttribute;
using PropertyAttributes = System.Reflection.PropertyAttributes;
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.OracleClient
{
    /// <summary>
    /// Holds no state of its own: every call works only from the descriptor dictionary and the
    /// delegate type it is given, so the closures it returns can be shared.
    /// </summary>
    internal static class FactoriaMetodosOracleClient
    {
        /// <summary>
        /// Captures the descriptor dictionary and connection type in a closure, so callers only
        /// supply the delegate type and Config for each function they want built.
        /// </summary>
        public static Func<Type, Config, Delegate> CrearFactoria(IDictionary<Type, IDescriptorTipo> p_tipos, string p_tipoConexion)
        {
            return (p_tipoDelegado, p_config) => Crear(p_tipos, p_tipoDelegado, p_config, p_tipoConexion);
        }

        /// <summary>
        /// Reads the delegate's Invoke signature to pick the generated form, then turns the
        /// MetodoDinamico into an instance of the requested delegate type.
        /// </summary>
        static Delegate Crear(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipoDelegado, Config p_config, string p_tipoConexion)
        {
            MethodInfo v_metodo = p_tipoDelegado.GetMethod("Invoke");
            // SingleOrDefault yields null when the attribute is absent, and throws if the delegate
            // type carries more than one NombreAttribute.
            NombreAttribute v_nombreAtributo = (NombreAttribute)p_tipoDelegado.GetCustomAttributes(typeof(NombreAttribute), false).SingleOrDefault();
            // The chosen name becomes the stored procedure's CommandText and the label in every
            // trace line, so a NombreAttribute lets it differ from the .NET type name.
            string v_nombreFuncion = (v_nombreAtributo == null) ? p_tipoDelegado.Name : v_nombreAtributo.Nombre;
            Type v_tipoResultado = v_metodo.ReturnType;
            ParameterInfo[] v_parametros = v_metodo.GetParameters();
            MetodoDinamico v_metodoDinamico;

            // Only a return type whose generic definition is exactly IEnumerable<> takes the
            // row-reading path. For example, a delegate returning List<T> or IList<T> fails this
            // test and is built as a non-query call, with its return value read from a ReturnValue
            // parameter.
            if (v_tipoResultado.IsGenericType && v_tipoResultado.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                v_metodoDinamico = CrearMetodoEnumerable(p_tipos, v_nombreFuncion, p_tipoDelegado, v_metodo, v_tipoResultado, v_parametros, p_config);
            else
                v_metodoDinamico = CrearMetodoNonQuery(p_tipos, v_nombreFuncion, v_metodo, v_parametros, p_config);

            // Both branches leave a non-null MetodoDinamico here; GenerarDelegado binds it to
            // p_tipoDelegado, so the delegate's signature must match the Invoke method the body
            // was built from.
            return v_metodoDinamico.GenerarDelegado(p_tipoDelegado);
        }

        /// <summary>
        /// Same closure pattern as CrearFactoria, but for delegates whose SQL text is passed in at
        /// call time instead of a procedure name.
        /// </summary>
        public static Func<Delegate, Type, Config, Delegate> CrearFactoriaSql(IDictionary<Type, IDescriptorTipo> p_tipos, string p_tipoConexion)
        {
            return (p_sql, p_tipoDelegado, p_config) => CrearSql(p_tipos, p_sql, p_tipoDelegado, p_config, p_tipoConexion);
        }

        /// <summary>
        /// Only enumerable results are supported on the SQL-text path. Any other return type raises
        /// NotImplementedException before any type is emitted.
        /// </summary>
        static Delegate CrearSql(IDictionary<Type, IDescriptorTipo> p_tipos, Delegate p_sql, Type p_tipoDelegado, Config p_config, string p_tipoConexion)
        {
            MethodInfo v_metodo = p_tipoDelegado.GetMethod("Invoke");
            Type v_tipoResultado = v_metodo.ReturnType;
            ParameterInfo[] v_parametros = v_metodo.GetParameters();
            MetodoDinamico v_metodoDinamico;

            if (v_tipoResultado.IsGenericType && v_tipoResultado.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                v_metodoDinamico = CrearMetodoEnumerableSql(p_tipos, p_tipoDelegado, v_metodo, v_tipoResultado, v_parametros, p_config);
            else
                throw new NotImplementedException();

            return v_metodoDinamico.GenerarDelegado(p_tipoDelegado);
        }

        /// <summary>
        /// Finds the descriptor for a parameter, property or return type. For a ref or out
        /// parameter such as "ref int", the by-ref type is first reduced to int, so both share one
        /// descriptor entry.
        /// </summary>
        static IDescriptorTipo ObtenerDescriptor(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipo)
        {
            if (p_tipo.IsByRef)
                p_tipo = p_tipo.GetElementType();

            // Reading the IDictionary indexer for a type that has no entry throws
            // KeyNotFoundException, so every parameter, property and return type that reaches here
            // needs a registered descriptor.
            return p_tipos[p_tipo];
        }

        /// <summary>
        /// Emits the item and enumerator types into a fresh collectible assembly, then returns a
        /// method body that only creates and returns an enumerator. The stored procedure does not
        /// run until that enumerator is moved.
        /// </summary>
        private static MetodoDinamico CrearMetodoEnumerable(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoDelegado, MethodInfo p_especificacionMetodo, Type p_tipoResultado, ParameterInfo[] p_parametros, Config p_config)
        {
            // RunAndCollect lets the emitted types be unloaded once nothing references them.
            // Assembly, module and type names are all derived from the delegate type's name.
            Ensamblado v_ensamblado = new Ensamblado(string.Format("{0}_Ensamblado", p_tipoDelegado.Name), AssemblyBuilderAccess.RunAndCollect);
            Modulo v_modulo = v_ensamblado.DefinirModulo(string.Format("{0}_Modulo", p_tipoDelegado.Name));
            MetodoDinamico v_metodoDinamico = null;

            // The callbacks nest because each type needs the one before it. The item type must
            // exist before MoveNext can construct rows, and the enumerator type must exist before
            // the returned method can instantiate it. The result is assigned only in the innermost
            // callback.
            CrearTipoElemento(v_modulo, p_tipoDelegado, p_tipoResultado, p_config, p_tipoElemento => CrearTipoEnumerador(p_tipos, v_modulo, p_nombreFuncion, p_tipoDelegado, p_parametros, p_tipoResultado, p_tipoElemento, p_config, p_tipoEnumerador =>
            {
                ParametroTransaccion v_parametroTransaccion = new ParametroTransaccion();

                // DefaultIfEmpty on an empty sequence yields exactly one element, the
                // ParametroTransaccion. For a delegate (tx, a, b), this gives [transaction, a, b],
                // matching the enumerator constructor's argument order, whose first field is read
                // back as the transaction in MoveNext.
                IParametro[] v_parametros = Enumerable.Empty<IParametro>()
                    .DefaultIfEmpty(v_parametroTransaccion)
                    .Concat(p_especificacionMetodo.GetParameters().Skip(1)
                        .Select(p_info => Expresion.Parametro(p_info))
                        .Cast<IParametro>())
                    .ToArray();

                // The generated method does no database work: it returns a new enumerator that
                // holds the argument values, so the call is deferred until enumeration.
                v_metodoDinamico =
                    new MetodoDinamico(
                       p_especificacionMetodo,
                       p_this => Sentencia.Return(Expresion.Instancia(p_tipoEnumerador, v_parametros))
                    );
            }));

            // The method returns whatever the innermost callback stored in v_metodoDinamico once
            // Generar has finished.
            v_ensamblado.Generar();

            return v_metodoDinamico;
        }

        /// <summary>
        /// Defines the sealed enumerator class that is both the returned IEnumerable&lt;T&gt; and
        /// its IEnumerator&lt;T&gt;. It keeps one field per delegate argument plus the running
        /// state, the command, the ref cursor and the data reader, and Dispose releases the last
        /// three.
        /// </summary>
        private static void CrearTipoEnumerador(IDictionary<Type, IDescriptorTipo> p_tipos, Modulo p_modulo, string p_nombreFuncion, Type p_tipoDelegado, ParameterInfo[] p_parametros, Type p_tipoResultado, Type p_tipoElemento, Config p_config, Action<Type> p_callback)
        {
            // Both constructed interfaces reuse the result's generic argument. For
            // IEnumerable<IFila>, they become IEnumerator<IFila> and IEnumerable<IFila>.
            Type v_tipoResultadoEnumerador = typeof(IEnumerator<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
            Type v_tipoResultadoEnumerable = typeof(IEnumerable<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
            Type[] v_tiposBase =
            {
                v_tipoResultadoEnumerador,
                typeof(System.Collections.IEnumerator),
                v_tipoResultadoEnumerable,
                typeof(System.Collections.IEnumerable),
                typeof(IDisposable)
            };
            // p_callback is handed on here, so the caller's next step gets the enumerator type
            // once DefinirTipo provides it.
            Tipo v_enumerador = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Enumerador", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(object), v_tiposBase, p_callback);
            // Field i holds delegate argument i, with the argument's name plus "_". MoveNext
            // treats field 0 as the transaction and the rest as procedure inputs, in declaration
            // order.
            Campo[] v_campos = p_parametros.Select(p_parametro => v_enumerador.DefinirCampo(p_parametro.Name + "_", p_parametro.ParameterType, FieldAttributes.Private)).ToArray();
            // estado_ is 0 until the first MoveNext has executed the command, and is set to 1
            // afterwards. The value selects which of MoveNext's two branches runs.
            Campo v_estado = v_enumerador.DefinirCampo("estado_", typeof(int), FieldAttributes.Private);
            Type v_interfazElemento = p_tipoResultado.GetGenericArguments()[0];
            Campo v_current = v_enumerador.DefinirCampo("current_", v_interfazElemento, FieldAttributes.Private);
            Campo v_comando = v_enumerador.DefinirCampo("command_", typeof(IDbCommand), FieldAttributes.Private);
            // The ref cursor type is loaded by its assembly-qualified name through Type.GetType,
            // so the field's type depends on that assembly being resolvable when this runs.
            Campo v_oracleRefCursor = v_enumerador.DefinirCampo("oracleRefCursor_", Type.GetType("Oracle.ManagedDataAccess.Types.OracleRefCursor,Oracle.ManagedDataAccess"), FieldAttributes.Private);
            Campo v_dataReader = v_enumerador.DefinirCampo("dataReader_", typeof(IDataReader), FieldAttributes.Private);

            // Argument 0 of an instance constructor is the object itself, so delegate parameter at
            // Position p is read from argument p + 1. All state fields start at 0 or null, so
            // Dispose before any MoveNext has nothing to release.
            Constructor v_constructor =
                new Constructor(
                    MethodAttributes.Public | MethodAttributes.HideBySig,
                    CallingConventions.Standard,
                    v_enumerador.builder,
                    p_parametros.Select(p_parametro => p_parametro.ParameterType).ToArray(),
                    p_this => Sentencia.Nop()
                        .Luego(p_parametros.Zip(v_campos, (p_parametro, p_campo) => Sentencia.Asignacion(Expresion.Campo(p_this, p_campo), Expresion.Parametro(p_parametro, p_parametro.Position + 1))))
                        .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, v_estado), Expresion.Entero(0)))
                        .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, v_current), Expresion.Nulo))
                        .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo))
                        .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, v_oracleRefCursor), Expresion.Nulo))
                        .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo))
                        .Luego(Sentencia.Return())
                )
                ;
            v_enumerador.Insertar(v_constructor);

            // Non-generic IEnumerator.Current returns the same current_ field as the generic
            // getter. It is emitted private and is passed the interface getter it implements
            // through Sobrecarga.
            v_enumerador.Insertar(
                new Propiedad("Current", PropertyAttributes.None, new Metodo(
                    "get_Current",
                    MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.NewSlot,
                    typeof(object), DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))).Sobrecarga(typeof(System.Collections.IEnumerator).GetProperty("Current").GetGetMethod()))
            );

            // Reset throws NotSupportedException because the reader cannot be rewound. To read the
            // rows again, callers call GetEnumerator, which starts from the stored arguments.
            v_enumerador.Insertar(
                new Metodo(
                    "Reset",
                    MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(void), DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException)))
                        .Luego(Sentencia.Return())
                )
            );

            // Generic Current returns the last row built by MoveNext, and is null before the first
            // successful MoveNext.
            v_enumerador.Insertar(
                new Propiedad("Current", PropertyAttributes.None, new Metodo(
                    "get_Current",
                    MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.NewSlot,
                    v_interfazElemento, DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))).Sobrecarga(v_tipoResultadoEnumerador.GetProperty("Current").GetGetMethod()))
            );

            // MoveNext is built separately because it needs every field defined above, plus the
            // emitted item type, to build rows.
            CrearMetodo__IEnumerator_MoveNext(
                p_tipos,
                p_nombreFuncion,
                p_tipoResultado,
                p_parametros,
                p_tipoElemento,
                v_enumerador,
                v_campos,
                v_estado,
                v_current,
                v_comando,
                v_oracleRefCursor,
                v_dataReader,
                p_config
            );

            // The non-generic GetEnumerator throws NotSupportedException, so only the generic
            // IEnumerable<T> path can be enumerated.
            v_enumerador.Insertar(
                new Metodo(
                    "GetEnumerator",
                    MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(System.Collections.IEnumerator), DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException)))
                        .Luego(Sentencia.Return())
                )
            );

            // Each GetEnumerator call builds a new instance from the stored argument fields, with
            // state 0. As a result, every foreach re-runs the stored procedure with the same
            // arguments and never shares a reader with another enumeration.
            v_enumerador.Insertar(
                new Metodo(
                    "GetEnumerator",
                    MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    v_tipoResultadoEnumerador, DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Return(
                        Expresion.Instancia(
                            v_constructor,
                            v_campos.Select(p_campo => Expresion.Campo(p_this, p_campo)).ToArray()
                        )
                    )
                ).Sobrecarga(v_tipoResultadoEnumerable.GetMethod("GetEnumerator"))
            );

            // Releases the ref cursor, then the reader, then the command. Each step checks for
            // null and then clears its field, so a second Dispose, or a Dispose before MoveNext,
            // skips the calls and only writes the closing <<< trace line.
            v_enumerador.Insertar(
                new Metodo(
                    "Dispose",
                    MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(void), DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_oracleRefCursor), Expresion.Nulo)),
                            Sentencia.Luego(Sentencia.Llamada(Expresion.Campo(p_this, v_oracleRefCursor), "Dispose", typeof(IDisposable)),
                            Sentencia.Asignacion(Expresion.Campo(p_this, v_oracleRefCursor), Expresion.Nulo)))
                        .Luego(Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)),
                            Sentencia.Luego(Sentencia.Llamada(Expresion.Campo(p_this, v_dataReader), "Dispose", typeof(IDisposable)),
                            Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo))))
                        .Luego(Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_comando), Expresion.Nulo)),
                            Sentencia.Luego(Sentencia.Llamada(Expresion.Campo(p_this, v_comando), "Dispose", typeof(IDisposable)),
                            Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo))))
                        .Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("<<< {0}()", p_nombreFuncion))))
                        .Luego(Sentencia.Return())
                )
            );
        }

        /// <summary>
        /// Emits MoveNext. The first call (estado_ 0) builds the command from the stored arguments,
        /// runs the procedure, and opens a reader on the ref cursor it returns. Every call then
        /// reads one row and turns it into an item instance.
        /// </summary>
        private static void CrearMetodo__IEnumerator_MoveNext(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoResultado, ParameterInfo[] p_parametros, Type p_tipoElemento, Tipo p_enumerador, Campo[] p_campos, Campo p_estado,
                                                              Campo p_current, Campo p_comando, Campo p_oracleRefCursor, Campo p_dataReader, Config p_config)
        {
            // These are locals of the emitted MoveNext, not of this builder. Their values last
            // only for one MoveNext call, which is why the command, cursor and reader are also
            // copied into fields.
            Variable v_transaccion = new Variable(typeof(IDbTransaction));
            Variable v_comando = new Variable(typeof(IDbCommand));
            Variable v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
            Variable v_oracleCursor = new Variable(Type.GetType("Oracle.ManagedDataAccess.Types.OracleRefCursor,Oracle.ManagedDataAccess"));
            Variable v_dataReader = new Variable(typeof(IDataReader));
            Variable v_crono = new Variable(typeof(Stopwatch));
            // The properties of every interface in the result's generic arguments, in
            // GetProperties order. Index i of this array pairs with reader column i, both in the
            // row trace and in the item constructor.
            var v_propiedades =
                p_tipoResultado
                    .GetGenericArguments()
                    .SelectMany(p_interfazElemento => p_interfazElemento.GetProperties())
                    .ToArray();
            // OracleParameter is also resolved by name, because its OracleDbType property is set
            // through a property lookup on that type rather than through IDataParameter.
            Type v_tipoParametroBdOracle = Type.GetType("Oracle.ManagedDataAccess.Client.OracleParameter,Oracle.ManagedDataAccess");
            Variable v_parametroDataReader = new Variable(v_tipoParametroBdOracle);
            // Pairs each delegate parameter after the transaction with its field and a fresh
            // IDataParameter local. For (tx, a, b), this yields a→a_ and b→b_, and field 0 (tx_)
            // is left out because it supplies the connection.
            var v_parametros =
                p_parametros
                    .Skip(1)
                    .Zip(p_campos.Skip(1), (p_parametro, p_campo) => new { Parametro = p_parametro, Campo = p_campo, ParametroBd = new Variable(typeof(IDataParameter)), Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType) })
                    .ToArray();
            // Descriptor and column ordinal for each item property, used to convert reader column
            // Posicion into that property's .NET type.
            var v_columnas =
                v_propiedades
                    .Select((p_propiedad, p_indice) => new { Descriptor = ObtenerDescriptor(p_tipos, p_propiedad.PropertyType), Posicion = p_indice })
                    .ToArray();
            // Holds the result of IDataReader.Read, so the emitted code can branch on it after the
            // try/catch has closed.
            Variable v_resultado = new Variable(typeof(bool));

            // In state 0, the command takes its connection and transaction from field 0, runs as a
            // stored procedure named after the function, and gets one parameter per input followed
            // by an output RefCursor parameter. The stored arguments are formatted for the opening
            // trace. After ExecuteNonQuery, the cursor comes from that last parameter's Value. In
            // state 1, the locals are reloaded from fields. Any Read failure is rethrown as
            // DalrazoException carrying the message and the function name. The bool results 0 and
            // 1 mean false and true, and each returned row is built positionally from reader
            // column i.
            p_enumerador.Insertar(
                new Metodo(
                    "MoveNext",
                    MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(bool), DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Si(Expresion.Igual(Expresion.Campo(p_this, p_estado), Expresion.Entero(0)),
                        Sentencia.Asignacion(v_transaccion, Expresion.Campo(p_this, p_campos[0]))
                            .Luego(Sentencia.Asignacion(v_comando, Expresion.Llamada(Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection))))
                            .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction))))
                            .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion))
                            .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.StoredProcedure)))
                            .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), Expresion.Texto(p_nombreFuncion)))
                            .Luego(Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand))))
                            .Luego(v_parametros.Select(p_parametro => Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
                                    .Luego(Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd))
                                    .Luego(p_parametro.Descriptor.InicializacionParametroBd(p_parametro.ParametroBd, p_parametro.Parametro))
                                    .Luego(Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(Expresion.Campo(p_this, p_parametro.Campo))))
                            ))
                            .Luego(Sentencia.Asignacion(v_parametroDataReader, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand))))
                            .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_parametroDataReader, "OracleDbType", v_tipoParametroBdOracle), Expresion.Entero((int)OracleDbType.RefCursor)))
                            .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_parametroDataReader, "Direction", typeof(IDataParameter)), Expresion.Entero((int)ParameterDirection.Output)))
                            .Luego(Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), v_parametroDataReader))
                            .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, p_comando), v_comando))
                            .LuegoSi(p_parametros.Skip(1).Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string),
                                Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
                                Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion, p_parametros.Skip(1).Select((p_parametro, p_indice) => p_parametro.IsDefined(typeof(OutAttribute), false) ? p_parametro.Name : string.Format(ObtenerDescriptor(p_tipos, p_parametro.ParameterType).FormatoLiteral, "{" + p_indice + "}")).Aggregate((a, b) => a + ", " + b))),
                                Expresion.Array<object>(p_campos.Skip(1).Select(p_campo => Expresion.ComoReferencia(Expresion.Campo(p_this, p_campo))).ToArray())
                            )))
                            .LuegoSi(!p_parametros.Skip(1).Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion))))
                            .LuegoSi(!p_config.Traza, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(">>> Sin trazas")))
                            .Luego(Sentencia.Llamada(v_comando, "ExecuteNonQuery", typeof(IDbCommand)))
                            .Luego(Sentencia.Asignacion(v_oracleCursor, Expresion.Propiedad(v_parametroDataReader, "Value", typeof(IDataParameter))))
                            .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, p_oracleRefCursor), v_oracleCursor))
                            .Luego(Sentencia.Asignacion(v_dataReader, Expresion.Llamada(v_oracleCursor, "GetDataReader", Type.GetType("Oracle.ManagedDataAccess.Types.OracleRefCursor,Oracle.ManagedDataAccess"))))
                            .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, p_dataReader), v_dataReader))
                            .Luego(Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch))))
                            .LuegoSi(p_config.Traza, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => propertyInfo.Name).Aggregate((a, b) => a + "\t" + b)))))
                            .LuegoSi(p_config.Traza, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => new string('-', propertyInfo.Name.Length)).Aggregate((a, b) => a + "\t" + b)))))
                            .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, p_estado), Expresion.Entero(1))),
                        Sentencia.Asignacion(v_comando, Expresion.Campo(p_this, p_comando))
                            .Luego(Sentencia.Asignacion(v_dataReader, Expresion.Campo(p_this, p_dataReader))))
                 .Luego(Sentencia.Try(
                     Sentencia.Asignacion(v_resultado, Expresion.Llamada(Expresion.Campo(p_this, p_dataReader), "Read", typeof(IDataReader))),
                     Sentencia.Catch<Exception>(p_excepcion => Sentencia.Throw(Expresion.Instancia(typeof(DalrazoException), Expresion.Propiedad(p_excepcion, "Message", typeof(Exception)), Expresion.Texto(p_nombreFuncion))))))
                 .Luego(Sentencia.Si(Expresion.No(v_resultado), Sentencia.Return(Expresion.Entero(0))))
                 .LuegoSi(p_config.Traza, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => "{" + index + "}").Aggregate((a, b) => a + "\t" + b))), Expresion.Array<object>(v_propiedades.Select((p_propiedad, p_indice) => Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_indice))).ToArray()))))
                 .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, p_current), Expresion.Instancia(p_tipoElemento, v_columnas.Select(p_propiedad => Expresion.ComoValorNet(Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_propiedad.Posicion)), p_propiedad.Descriptor)).ToArray())))
                 .Luego(Sentencia.Return(Expresion.Entero(1)))
                )
                );
        }

        /// <summary>
        /// Defines the sealed row class, named after the delegate type plus "_Item", which
        /// implements the result's element interfaces. It keeps one private field per interface
        /// property, fills them all from the constructor, and exposes each through a getter. It
        /// then hands the type on through p_callback.
        /// </summary>
        private static void CrearTipoElemento(Modulo p_modulo, Type p_tipoDelegado, Type p_tipoResultado, Config p_config, Action<Type> p_callback)
        {
            Type[] v_interfaces = p_tipoResultado.GetGenericArguments();
            // Every generic argument becomes an implemented interface. For IEnumerable<IFila>, the
            // class implements only IFila.
            Tipo v_tipo = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Item", TypeAttributes.Sealed, typeof(object), v_interfaces, p_callback);
            PropertyInfo[] v_propiedades = v_interfaces.SelectMany(p_tipoElemento => p_tipoElemento.GetProperties()).ToArray();
            // Each property gets a field named "_" plus the property name. If two interfaces
            // declare the same property name, two fields with the same name are requested.
            Campo[] v_campos = v_propiedades.Select(p_propiedad => v_tipo.DefinirCampo("_" + p_propiedad.Name, p_propiedad.PropertyType, FieldAttributes.Private)).ToArray();

            // Constructor arguments follow property order, starting at argument 1 because argument
            // 0 is the instance. This matches MoveNext, which passes column i's converted value as
            // argument i + 1.
            v_tipo.Insertar(
                new Constructor(
                    MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName,
                    CallingConventions.HasThis,
                    v_tipo.builder,
                    v_propiedades.Select(p_propiedad => p_propiedad.PropertyType).ToArray(),
                    p_this => Sentencia.Nop()
                        .Luego(v_campos
                            .Select((p_campo, p_indice) => new { Parametro = Expresion.Parametro(p_indice + 1, p_campo.Nombre, p_campo.Tipo, Direccion.Entrada, (IDecorable)null), Campo = Expresion.Campo(p_this, p_campo) })
                            .Select(p_par => Sentencia.Asignacion(p_par.Campo, p_par.Parametro)))
                        .Luego(Sentencia.Return())
                )
            );

            // Each getter is public, virtual and final, and named "get_" plus the property name,
            // which gives the interface property an implementation that returns the stored field.
            v_tipo.Insertar(
                v_propiedades
                    .Zip(v_campos, (p_info, p_campo) => new { Nombre = p_info.Name, Campo = p_campo })
                    .Select(p_par => new Propiedad(p_par.Nombre, PropertyAttributes.None, new Metodo(
                        "get_" + p_par.Nombre,
                        MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName,
                        p_par.Campo.Tipo, DefinicionParametroMetodo.ParametrosVacios,
                        p_this => Sentencia.Return(Expresion.Campo(p_this, p_par.Campo)))))
            );
        }

        /// <summary>
        /// Builds the body for a procedure call that returns no rows. It traces the call and runs
        /// ExecuteNonQuery inside the transaction. It then copies out and in-out values back to the
        /// caller's parameters, and reads a non-void result from a ReturnValue parameter. The body
        /// disposes the command on success and on failure, and traces elapsed time.
        /// </summary>
        private static MetodoDinamico CrearMetodoNonQuery(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, MethodInfo p_metodo, ParameterInfo[] p_parametros, Config p_config)
        {
            ParametroTransaccion v_transaccion = new ParametroTransaccion();
            var v_parametros =
                p_parametros
                    .Skip(1)
                    .Select(p_parametro => new { Parametro = Expresion.Parametro(p_parametro), ParametroBd = new Variable(typeof(IDataParameter)), Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType) })
                    .ToArray()
                ;
            // Where is lazy, but it only filters the fixed array above, so both of its later uses
            // see the same output parameters.
            var v_parametrosDeSalida = v_parametros.Where(p_parametro => p_parametro.Parametro.DeSalida);
            Variable v_resultado = null;
            IDescriptorTipo v_descriptorResultado = null;
            Variable v_parametroResultado = null;

            // The result variable, its descriptor and its ReturnValue parameter exist only for
            // non-void methods. For void methods they stay null, and every use below is guarded by
            // the same ReturnType test.
            if (!p_metodo.ReturnType.Equals(typeof(void)))
            {
                v_descriptorResultado = ObtenerDescriptor(p_tipos, p_metodo.ReturnType);
                v_resultado = new Variable(p_metodo.ReturnType);
                v_parametroResultado = new Variable(typeof(IDataParameter));
            }

            Variable v_comando = new Variable(typeof(IDbCommand));
            Variable v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
            Variable v_crono = new Variable(typeof(Stopwatch));
            // The opening trace's format string is built now and filled at run time. If
            // FormatoLiteral were "'{0}'", inputs a and c with in-out b would give ">>> F('{0}',
            // b:='{1}', '{2}')". A pure out parameter shows only its name, and its slot in the
            // value array is null.
            MetodoDinamico v_metodoDinamico =
                new MetodoDinamico(
                   p_metodo,
                   p_this => Sentencia.Nop()
                       .LuegoSi(v_parametros.Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)), Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion, v_parametros.Select((p_parametro, p_indice) => !p_parametro.Parametro.DeSalida && !p_parametro.Parametro.DeEntradaSalida ? string.Format(p_parametro.Descriptor.FormatoLiteral, "{" + p_indice + "}") : p_parametro.Parametro.Nombre + (p_parametro.Parametro.DeEntradaSalida ? ":=" + string.Format(p_parametro.Descriptor.FormatoLiteral, "{" + p_indice + "}") : "")).Aggregate((a, b) => a + ", " + b))), Expresion.Array<object>(v_parametros.Select(p_parametro => {
                           // Only pure out parameters have no value to show, so their array slot
                           // is null to keep later indices aligned with the format placeholders.
                           if (!p_parametro.Parametro.DeEntrada && !p_parametro.Parametro.DeEntradaSalida)
                           {
                               return Expresion.Nulo;
                           }
                           else
                           {
                               return p_parametro.Descriptor.ComoValorBd(p_parametro.Parametro);
                           }
                       }).ToArray()))))
                       .LuegoSi(!v_parametros.Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion))))
                       .Luego(Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch))))
                       .Luego(Sentencia.Asignacion(v_comando, Expresion.Llamada(Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection))))
                       .Luego(Sentencia.Try(
                            Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)))
                                .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion))
                                .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.StoredProcedure)))
                                .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), Expresion.Texto(p_nombreFuncion)))
                                .Luego(Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand))))
                                .LuegoSi(!p_metodo.ReturnType.Equals(typeof(void)), () => Sentencia.Asignacion(v_parametroResultado, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
                                        .Luego(Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), v_parametroResultado))
                                        .Luego(v_descriptorResultado.InicializacionParametroBd(v_parametroResultado, p_metodo.ReturnParameter))
                                        .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_parametroResultado, "Direction", typeof(IDataParameter)), Expresion.Entero((int)ParameterDirection.ReturnValue))))
                                .Luego(v_parametros.Select(p_parametro => Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
                                        .Luego(Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd))
                                        .Luego(Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "ParameterName", typeof(IDataParameter)), Expresion.Texto(p_parametro.Parametro.Nombre)))
                                        .Luego(p_parametro.Descriptor.InicializacionParametroBd(p_parametro.ParametroBd, p_parametro.Parametro))
                                        .Luego(Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Direction", typeof(IDataParameter)), Expresion.Entero((int)ObtenerDireccionParametroBd(p_parametro.Parametro))))
                                        .LuegoSi(p_parametro.Parametro.DeEntrada || p_parametro.Parametro.DeEntradaSalida, () => Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(p_parametro.Parametro)))
                                ))
                                .Luego(Sentencia.Try(
                                    Sentencia.Llamada(v_comando, "ExecuteNonQuery", typeof(IDbCommand)),
                                    Sentencia.Catch<Exception>(p_excepcion => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string),
                                                Expresion.Texto(string.Format("Error {{0}} al ejecutar {0}:\n{{1}}\n{{2}}", p_nombreFuncion)),
                                                Expresion.Llamada(p_excepcion, "GetType", typeof(object)),
                                                Expresion.Propiedad(p_excepcion, "Message", typeof(Exception)),
                                                Expresion.Propiedad(p_excepcion, "StackTrace", typeof(Exception))))
                                        .Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("!!! {0}()", p_nombreFuncion))))
                                        .Luego(Sentencia.Rethrow()))))
                                .Luego(v_parametrosDeSalida.Select(p_parametro => Sentencia.Asignacion(p_parametro.Parametro, Expresion.ComoValorNet(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor))))
                                .LuegoSi(!p_metodo.ReturnType.Equals(typeof(void)), () => Sentencia.Asignacion(v_resultado, Expresion.ComoValorNet(Expresion.Propiedad(v_parametroResultado, "Value", typeof(IDataParameter)), v_descriptorResultado)))
                                .Luego(Sentencia.Catch<Exception>(p_excepcion => Sentencia.Llamada(v_comando, "Dispose", typeof(IDisposable))
                                    .Luego(Sentencia.Asignacion(v_comando, Expresion.Nulo))
                                    .Luego(Sentencia.Rethrow())))
                       ))
                       .Luego(Sentencia.Llamada(v_comando, "Dispose", typeof(IDisposable)))
                       .Luego(Sentencia.Asignacion(v_comando, Expresion.Nulo))
                       .Luego(Sentencia.Llamada(v_crono, "Stop", typeof(Stopwatch)))
                       .Luego(v_parametrosDeSalida.Select(p_parametro => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string),
                             Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
                             Expresion.Texto(string.Format("    {0} = {1}", p_parametro.Parametro.Nombre, string.Format(p_parametro.Descriptor.FormatoLiteral, "{0}"))),
                             Expresion.Array<object>(Expresion.ComoReferencia(Expresion.ComoValorNet(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor)))))))
                       .LuegoSi(!p_metodo.ReturnType.Equals(typeof(void)), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string),
                             Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
                             Expresion.Texto(string.Format("<<< {0}() = {1}   // Tiempo transcurrido: {{1}}", p_nombreFuncion, string.Format(v_descriptorResultado.FormatoLiteral, "{0}"))),
                             Expresion.Array<object>(Expresion.ComoReferencia(Expresion.ComoValorNet(Expresion.Propiedad(v_parametroResultado, "Value", typeof(IDataParameter)), v_descriptorResultado)), Expresion.ComoReferencia(Expresion.Propiedad(v_crono, "Elapsed", typeof(Stopwatch)))))))
                       .LuegoSi(p_metodo.ReturnType.Equals(typeof(void)), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Texto(string.Format("<<< {0}()   // Tiempo transcurrido: {{0}}", p_nombreFuncion)), Expresion.ComoReferencia(Expresion.Propiedad(v_crono, "Elapsed", typeof(Stopwatch))))))
                       .Luego(Sentencia.Return(v_resultado))
                );

            return v_metodoDinamico;
        }

        /// <summary>
        /// Maps the parameter's direction flags to ADO.NET directions: Entrada to Input and Salida
        /// to Output. Entrada|Salida, and any other value, fall through to InputOutput.
        /// </summary>
        private static ParameterDirection ObtenerDireccionParametroBd(IParametro p_parametro)
        {
            ParameterDirection v_direccion;

            switch (p_parametro.Direccion)
            {
                case Direccion.Entrada:
                    v_direccion = ParameterDirection.Input;
                    break;
                case Direccion.Salida:
                    v_direccion = ParameterDirection.Output;
                    break;
                // The combined-flags label and default share one branch, so any unexpected
                // Direccion value is sent both ways rather than rejected.
                case Direccion.Entrada | Direccion.Salida:
                default:
                    v_direccion = ParameterDirection.InputOutput;
                    break;
            }

            return v_direccion;
        }

        /// <summary>
        /// Same deferred shape as CrearMetodoEnumerable, but the enumerator runs the SQL text from
        /// its second argument instead of a named procedure.
        /// </summary>
        private static MetodoDinamico CrearMetodoEnumerableSql(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipoDelegado, MethodInfo p_especificacionMetodo, Type p_tipoResultado, ParameterInfo[] p_parametros, Config p_config)
        {
            // Field 0 is read as the transaction and field 1 as the SQL text, so a delegate with
            // fewer than two parameters is rejected before anything is emitted.
            if (p_parametros.Length < 2)
                throw new InvalidOperationException("No puede crearse función si no tiene al menos los parámetros transacción y sql de tipo IDbTransaction y string respectivamente");

            // The "_Sql" suffix is used only in trace lines. The command text comes from the
            // caller's string at run time.
            string v_nombreFuncion = string.Format("{0}_Sql", p_tipoDelegado.Name);
            Ensamblado v_ensamblado = new Ensamblado(string.Format("{0}_Ensamblado", p_tipoDelegado.Name), AssemblyBuilderAccess.RunAndCollect);
            Modulo v_modulo = v_ensamblado.DefinirModulo(string.Format("{0}_Modulo", p_tipoDelegado.Name));
            MetodoDinamico v_metodoDinamico = null;

            // Same nesting as the procedure path: item type, then enumerator type, then the method
            // that creates the enumerator. The result is set only in the innermost callback.
            CrearTipoElemento(v_modulo, p_tipoDelegado, p_tipoResultado, p_config, p_tipoElemento => CrearTipoEnumeradorSql(p_tipos, v_modulo, v_nombreFuncion, p_tipoDelegado, p_parametros, p_tipoResultado, p_tipoElemento, p_config, p_tipoEnumerador =>
            {
                ParametroTransaccion v_parametroTransaccion = new ParametroTransaccion();

                // DefaultIfEmpty puts the transaction parameter first, so the enumerator receives
                // (transaction, sql, remaining arguments) in the same order as its fields.
                IParametro[] v_parametros = Enumerable.Empty<IParametro>()
                    .DefaultIfEmpty(v_parametroTransaccion)
                    .Concat(p_especificacionMetodo.GetParameters().Skip(1)
                        .Select(p_info => Expresion.Parametro(p_info))
                        .Cast<IParametro>())
                    .ToArray();

                v_metodoDinamico =
                    new MetodoDinamico(
                       p_especificacionMetodo,
                       p_this => Sentencia.Return(Expresion.Instancia(p_tipoEnumerador, v_parametros))
                    );
            }));

            v_ensamblado.Generar();

            return v_metodoDinamico;
        }

        /// <summary>
        /// Same enumerator class as the procedure path, minus the ref cursor field. The data reader
        /// comes directly from ExecuteReader, so Dispose only releases the reader and the command.
        /// </summary>
        private static void CrearTipoEnumeradorSql(IDictionary<Type, IDescriptorTipo> p_tipos, Modulo p_modulo, string p_nombreFuncion, Type p_tipoDelegado, ParameterInfo[] p_parametros, Type p_tipoResultado, Type p_tipoElemento, Config p_config, Action<Type> p_callback)
        {
            Type v_tipoResultadoEnumerador = typeof(IEnumerator<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
            Type v_tipoResultadoEnumerable = typeof(IEnumerable<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
            Type[] v_tiposBase =
            {
                v_tipoResultadoEnumerador,
                typeof(System.Collections.IEnumerator),
                v_tipoResultadoEnumerable,
                typeof(System.Collections.IEnumerable),
                typeof(IDisposable)
            };
            Tipo v_enumerador = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Enumerador", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(object), v_tiposBase, p_callback);
            // Field 0 holds the transaction, field 1 the SQL text, and fields 2 onward the values
            // bound as command parameters.
            Campo[] v_campos = p_parametros.Select(p_parametro => v_enumerador.DefinirCampo(p_parametro.Name + "_", p_parametro.ParameterType, FieldAttributes.Private)).ToArray();
            Campo v_estado = v_enumerador.DefinirCampo("estado_", typeof(int), FieldAttributes.Private);
            Type v_interfazElemento = p_tipoResultado.GetGenericArguments()[0];
            Campo v_current = v_enumerador.DefinirCampo("current_", v_interfazElemento, FieldAttributes.Private);
            Campo v_comando = v_enumerador.DefinirCampo("command_", typeof(IDbCommand), FieldAttributes.Private);
            Campo v_dataReader = v_enumerador.DefinirCampo("dataReader_", typeof(IDataReader), FieldAttributes.Private);

            // Copies each delegate argument from argument position p + 1 into its field, and
            // starts in state 0 with every other field null.
            Constructor v_constructor =
                new Constructor(
                    MethodAttributes.Public | MethodAttributes.HideBySig,
                    CallingConventions.Standard,
                    v_enumerador.builder,
                    p_parametros.Select(p_parametro => p_parametro.ParameterType).ToArray(),
                    p_this => Sentencia.Nop()
                        .Luego(p_parametros.Zip(v_campos, (p_parametro, p_campo) => Sentencia.Asignacion(Expresion.Campo(p_this, p_campo), Expresion.Parametro(p_parametro, p_parametro.Position + 1))))
                        .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, v_estado), Expresion.Entero(0)))
                        .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, v_current), Expresion.Nulo))
                        .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo))
                        .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo))
                        .Luego(Sentencia.Return())
                )
                ;
            v_enumerador.Insertar(v_constructor);

            v_enumerador.Insertar(
                new Propiedad("Current", PropertyAttributes.None, new Metodo(
                    "get_Current",
                    MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.NewSlot,
                    typeof(object), DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))).Sobrecarga(typeof(System.Collections.IEnumerator).GetProperty("Current").GetGetMethod()))
            );

            v_enumerador.Insertar(
                new Metodo(
                    "Reset",
                    MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(void), DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException)))
                        .Luego(Sentencia.Return())
                )
            );

            v_enumerador.Insertar(
                new Propiedad("Current", PropertyAttributes.None, new Metodo(
                    "get_Current",
                    MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.NewSlot,
                    v_interfazElemento, DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))).Sobrecarga(v_tipoResultadoEnumerador.GetProperty("Current").GetGetMethod()))
            );

            // Unlike the procedure variant, this MoveNext receives no Config, and its column
            // traces are written unconditionally.
            CrearMetodo__IEnumerator_MoveNextSql(
                p_tipos,
                p_nombreFuncion,
                p_tipoResultado,
                p_parametros,
                p_tipoElemento,
                v_enumerador,
                v_campos,
                v_estado,
                v_current,
                v_comando,
                v_dataReader
            );

            // As on the procedure path, only the generic GetEnumerator is usable. The non-generic
            // one throws.
            v_enumerador.Insertar(
                new Metodo(
                    "GetEnumerator",
                    MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(System.Collections.IEnumerator), DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException)))
                        .Luego(Sentencia.Return())
                )
            );

            // A fresh enumerator per GetEnumerator call means each foreach runs the SQL text again
            // with the same stored arguments.
            v_enumerador.Insertar(
                new Metodo(
                    "GetEnumerator",
                    MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    v_tipoResultadoEnumerador, DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Return(
                        Expresion.Instancia(
                            v_constructor,
                            v_campos.Select(p_campo => Expresion.Campo(p_this, p_campo)).ToArray()
                        )
                    )
                ).Sobrecarga(v_tipoResultadoEnumerable.GetMethod("GetEnumerator"))
            );

            // Disposes the reader before the command and clears each field, so repeated or early
            // Dispose calls skip the release calls and only write the closing trace.
            v_enumerador.Insertar(
                new Metodo(
                    "Dispose",
                    MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(void), DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)),
                            Sentencia.Luego(Sentencia.Llamada(Expresion.Campo(p_this, v_dataReader), "Dispose", typeof(IDisposable)),
                            Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)))
                        .Luego(Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_comando), Expresion.Nulo)),
                            Sentencia.Luego(Sentencia.Llamada(Expresion.Campo(p_this, v_comando), "Dispose", typeof(IDisposable)),
                            Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo))))
                        .Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("<<< {0}()", p_nombreFuncion))))
                        .Luego(Sentencia.Return())
                )
            );
        }

        /// <summary>
        /// Emits MoveNext for SQL text. The first call builds a Text command from field 1, binds
        /// the remaining fields as named parameters, and opens a reader with ExecuteReader. Every
        /// call reads one row, traces it, and builds Current.
        /// </summary>
        private static void CrearMetodo__IEnumerator_MoveNextSql(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoResultado, ParameterInfo[] p_parametros, Type p_tipoElemento, Tipo p_enumerador, Campo[] p_campos,
                                                                 Campo p_estado, Campo p_current, Campo p_comando, Campo p_dataReader)
        {
            Variable v_transaccion = new Variable(typeof(IDbTransaction));
            Variable v_sql = new Variable(typeof(string));
            Variable v_comando = new Variable(typeof(IDbCommand));
            Variable v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
            Variable v_crono = new Variable(typeof(Stopwatch));
            var v_propiedades =
                p_tipoResultado
                    .GetGenericArguments()
                    .SelectMany(p_interfazElemento => p_interfazElemento.GetProperties())
                    .ToArray();
            Variable v_dataReader = new Variable(typeof(IDataReader));
            // This pairing already skips the transaction. The emitted code applies Skip(1) again
            // to drop the SQL string, so for (tx, sql, a) only a becomes a command parameter.
            var v_parametros =
                p_parametros
                    .Skip(1)
                    .Zip(p_campos.Skip(1), (p_parametro, p_campo) => new { Parametro = p_parametro, Campo = p_campo, ParametroBd = new Variable(typeof(IDataParameter)), Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType) })
                    .ToArray();
            Variable v_resultado = new Variable(typeof(bool));

            // The parameters are named after the delegate parameters, then
            // OleDbCommandExtensions.ConvertNamedParametersToPositionalParameters is called on the
            // command before it is stored and executed. Unlike the procedure path, Read is not
            // wrapped. When the result type is exactly IEnumerable<IProxyDataRecord>, the item is
            // constructed from the reader itself. Otherwise, it is built from column i converted
            // by property i's descriptor.
            p_enumerador.Insertar(
                new Metodo(
                    "MoveNext",
                    MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    typeof(bool), DefinicionParametroMetodo.ParametrosVacios,
                    p_this => Sentencia.Si(Expresion.Igual(Expresion.Campo(p_this, p_estado), Expresion.Entero(0)),
                        Sentencia.Asignacion(v_transaccion, Expresion.Campo(p_this, p_campos[0]))
                            .Luego(Sentencia.Asignacion(v_sql, Expresion.Campo(p_this, p_campos[1])))
                            .Luego(Sentencia.Asignacion(v_comando, Expresion.Llamada(Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection))))
                            .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction))))
                            .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion))
                            .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.Text)))
                            .Luego(Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), v_sql))
                            .Luego(Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand))))
                            .Luego(v_parametros.Skip(1).Select(p_parametro => Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
                                    .Luego(Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd))
                                    .Luego(Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "ParameterName", typeof(IDataParameter)), Expresion.Texto(p_parametro.Parametro.Name)))
                                    .Luego(p_parametro.Descriptor.InicializacionParametroBd(p_parametro.ParametroBd, p_parametro.Parametro))
                                    .Luego(Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(Expresion.Campo(p_this, p_parametro.Campo))))
                            ))
                            .Luego(Sentencia.Llamada("ConvertNamedParametersToPositionalParameters", typeof(OleDbCommandExtensions), v_comando))
                            .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, p_comando), v_comando))
                            .LuegoSi(p_parametros.Skip(1).Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string),
                                Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
                                Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion, p_parametros.Skip(1).Select((p_parametro, p_indice) => p_parametro.IsDefined(typeof(OutAttribute), false) ? p_parametro.Name : string.Format(ObtenerDescriptor(p_tipos, p_parametro.ParameterType).FormatoLiteral, "{" + p_indice + "}")).Aggregate((a, b) => a + ", " + b))),
                                Expresion.Array<object>(p_campos.Skip(1).Select(p_campo => Expresion.ComoReferencia(Expresion.Campo(p_this, p_campo))).ToArray())
                            )))
                            .LuegoSi(!p_parametros.Skip(1).Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion))))
                            .Luego(Sentencia.Asignacion(v_dataReader, Expresion.Llamada(v_comando, "ExecuteReader", typeof(IDbCommand))))
                            .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, p_dataReader), v_dataReader))
                            .Luego(Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch))))
                            .Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => propertyInfo.Name).Aggregate((a, b) => a + "\t" + b)))))
                            .Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => new string('-', propertyInfo.Name.Length)).Aggregate((a, b) => a + "\t" + b)))))
                            .Luego(Sentencia.Asignacion(Expresion.Campo(p_this, p_estado), Expresion.Entero(1))),
                        Sentencia.Asignacion(v_comando, Expresion.Campo(p_this, p_comando))
                            .Luego(Sentencia.Asignacion(v_dataReader, Expresion.Campo(p_this, p_dataReader))))
                 .Luego(Sentencia.Asignacion(v_resultado, Expresion.Llamada(Expresion.Campo(p_this, p_dataReader), "Read", typeof(IDataReader))))
                 .Luego(Sentencia.Si(Expresion.No(v_resultado), Sentencia.Return(Expresion.Entero(0))))
                 .Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => "{" + index + "}").Aggregate((a, b) => a + "\t" + b))), Expresion.Array<object>(v_propiedades.Select((p_propiedad, p_indice) => Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_indice))).ToArray()))))
                 .LuegoSi(p_tipoResultado != typeof(IEnumerable<IProxyDataRecord>), () => Sentencia.Asignacion(Expresion.Campo(p_this, p_current), Expresion.Instancia(p_tipoElemento, v_propiedades
                     .Select((p_propiedad, p_indice) => new { Descriptor = ObtenerDescriptor(p_tipos, p_propiedad.PropertyType), Posicion = p_indice })
                     .ToArray()
                     .Select(p_propiedad => Expresion.ComoValorNet(Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_propiedad.Posicion)), p_propiedad.Descriptor))
                     .ToArray())))
                 .LuegoSi(p_tipoResultado == typeof(IEnumerable<IProxyDataRecord>), () => Sentencia.Asignacion(Expresion.Campo(p_this, p_current), Expresion.Instancia(p_tipoElemento, v_dataReader)))
                 .Luego(Sentencia.Return(Expresion.Entero(1)))
                ));
        }
    }
}
