/*
 * Tests the order types without a database. Pedido<T> can be delivered once any of its lines has
 * something prepared, formats as series and number, and refuses missing arguments. OF, AlbaranPed
 * and PedidoCliente have equality and hash codes that a HashSet relies on.
 */
using System;
using System.Collections.Generic;
using Dalrazo.Datos;
using Dalrazo.Datos.Entidades;
using Dalrazo.Rf;
using Xunit;

public class Pedidos
{
    /// <summary>A line of an order, as the terminal application hands it in.</summary>
    class Linea : ILineaPedido
    {
        /// <summary>
        /// Only the two settable quantities matter to Pedido here; every other member is a fixed
        /// value.
        /// </summary>
        public int Numero => 1;
        public Articulo Articulo => null;
        public string Descripcion => null;
        public Cantidad CantidadPendiente { get; set; }
        public Cantidad? CantidadPendiente2 => null;
        public Cantidad CantidadPreparada { get; set; }
        public Cantidad? CantidadPreparada2 => null;
        public Almacen Almacen => null;
        public string CodigoArticulo => null;
        public DetalleUbicaciones DetalleUbicaciones => null;
    }

    class Empresa : IEmpresa
    {
        public int Codigo { get; set; }
        public IGrupoEmpresas Grupo => null;
    }

    [Fact]
    public void Pedido_se_entrega_cuando_algo_esta_preparado()
    {
        var linea = new Linea();
        // The first line is never changed, so the result depends only on the second.
        var pedido = new Pedido<Linea>("PV", 12, new Transportista(), new[] { new Linea(), linea });

        // With nothing prepared on either line, the order cannot be delivered.
        Assert.False(pedido.PuedeEntregarse());
        linea.CantidadPreparada = 1;
        // One line with 1 prepared is enough, even though the other has none.
        Assert.True(pedido.PuedeEntregarse());
        // The series and the number are joined with a hyphen.
        Assert.Equal("PV-12", pedido.ToString());
        Assert.Throws<ArgumentNullException>(() => new Pedido<Linea>(null, 1, null, new Linea[0]));
        Assert.Throws<ArgumentNullException>(() => new Pedido<Linea>("PV", 1, null, null));
    }

    [Fact]
    public void Identidades_de_ordenes_albaranes_y_pedidos()
    {
        var empresa = new Empresa { Codigo = 1 };
        var articulo = new Articulo("TOR10", "UNI", null, false, false);
        var of = new OF(empresa, "OF", 5, articulo);
        Assert.Equal(of, new OF(empresa, "OF", 5, articulo));
        Assert.Equal(of.GetHashCode(), new OF(empresa, "OF", 5, articulo).GetHashCode());
        Assert.NotEqual(of, new OF(empresa, "OF", 6, articulo));
        Assert.False(of.Equals((object)null));

        var albaran = new AlbaranPed("AV", 3, "A", DateTime.Today);
        var mismoAlbaran = new AlbaranPed("AV", 3, "C", DateTime.Today.AddDays(1));
        // The third argument and the date do not count toward identity; series and number alone
        // make two delivery notes equal.
        Assert.Equal(albaran, mismoAlbaran);
        Assert.Equal(albaran.GetHashCode(), mismoAlbaran.GetHashCode());
        Assert.NotEqual(albaran, new AlbaranPed("AC", 3, "A", DateTime.Today));
        Assert.False(albaran.Equals((AlbaranPed)null));

        var pedido = new PedidoCliente("PV", 3, "A", DateTime.Today);
        Assert.Equal(pedido, new PedidoCliente("PV", 3, "S", DateTime.Today.AddDays(2)));
        // The hash codes agree while the third argument differs, matching the equality above.
        Assert.Equal(pedido.GetHashCode(), new PedidoCliente("PV", 3, "S", DateTime.Today).GetHashCode());
        Assert.NotEqual(pedido, new PedidoCliente("PV", 4, "A", DateTime.Today));
        // A customer order never equals a delivery note that has the same series and number.
        Assert.False(pedido.Equals((object)albaran));

        // A null series still hashes and compares, so these objects work as HashSet keys.
        Assert.Contains(new OF(empresa, null, 5, articulo), new HashSet<OF> { new OF(empresa, null, 5, articulo) });
        Assert.Contains(new AlbaranPed(null, 3, "A", DateTime.Today), new HashSet<AlbaranPed> { new AlbaranPed(null, 3, "C", DateTime.Today) });
        Assert.Contains(new PedidoCliente(null, 3, "A", DateTime.Today), new HashSet<PedidoCliente> { new PedidoCliente(null, 3, "S", DateTime.Today) });
    }
}
