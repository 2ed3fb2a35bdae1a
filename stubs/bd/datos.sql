-- Sample data of the ERP database stand-in: group 1, company 1.
USE CS_ACCSPY_PKG;

INSERT INTO ALMACENES VALUES (1, '01', 'Almacén central', 'S'), (1, '02', 'Tienda', 'N');

INSERT INTO ARTICULOS VALUES
  (1, 'TOR10', 'Tornillo 10 mm', 'UNI', 'CAJ', 'N', 'N'),
  (1, 'PIN20', 'Pintura blanca 20 l', 'UNI', 'KG', 'S', 'S');

INSERT INTO ARTICULOS_ALMACENES VALUES (1, 'TOR10', '01'), (1, 'PIN20', '01'), (1, 'PIN20', '02');

INSERT INTO EXISTENCIAS (GRUPO, GAART_COD, GAALMNOM_COD, GAUBIC_COD, LOTE, CANTIDAD1, CANTIDAD2) VALUES
  (1, 'TOR10', '01', '*', '*', 500, 5),
  (1, 'PIN20', '01', 'A-01', 'L2301', 12, 240),
  (1, 'PIN20', '01', 'A-02', 'L2302', 8, 160);

INSERT INTO CODIFICACIONES VALUES (1, '8412345678905', 'EAN13', 'TOR10', '2020-01-01', NULL, NULL, NULL);

INSERT INTO LISTAS_PREPARACION VALUES (1, 1, 'V', 'PV', 1, '2026-12-20 00:00:00', 430, 'Ferretería López');

INSERT INTO LINEAS_PREPARACION VALUES
  (1, 1, 'V', 'PV', 1, 1, 'TOR10', '01', 'PV', 1001, 1, 100, 1, 0, 0),
  (1, 1, 'V', 'PV', 1, 2, 'PIN20', '01', 'PV', 1001, 2, 10, 200, 2, 40);
