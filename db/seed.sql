-- Seed data: the administrator (admin@mirolix.cl, password Admin.2026, hashed as the Identity
-- stand-in hashes), its company, every role named in the controllers' attributes granted to it
-- for that company, and a few rows for each look-up.

INSERT INTO aspnetusers (Id, UserName, Email, PasswordHash) VALUES
    ('1', 'admin@mirolix.cl', 'admin@mirolix.cl', 'uhZ5WKVo+4u8b9pbhq5K4N0cevqtwoJq4TTBlQXuqgZAnCxJHWYbsJiRIUjJ4t6w');

INSERT INTO aspnetroles (Id, Name) VALUES
    ('1', 'core_company_associate'),
    ('2', 'core_company_create'),
    ('3', 'core_company_delete'),
    ('4', 'core_company_details'),
    ('5', 'core_company_edit'),
    ('6', 'core_company_index'),
    ('7', 'core_country_changestatus'),
    ('8', 'core_country_create'),
    ('9', 'core_country_delete'),
    ('10', 'core_country_details'),
    ('11', 'core_country_edit'),
    ('12', 'core_country_index'),
    ('13', 'core_district_create'),
    ('14', 'core_district_delete'),
    ('15', 'core_district_details'),
    ('16', 'core_district_edit'),
    ('17', 'core_district_index'),
    ('18', 'core_group_create'),
    ('19', 'core_group_deleteajax'),
    ('20', 'core_group_edit'),
    ('21', 'core_group_index'),
    ('22', 'core_permission_deleteajax'),
    ('23', 'core_permission_index'),
    ('24', 'core_permission_insertajax'),
    ('25', 'core_permission_updateajax'),
    ('26', 'core_province_create'),
    ('27', 'core_province_delete'),
    ('28', 'core_province_details'),
    ('29', 'core_province_edit'),
    ('30', 'core_province_index'),
    ('31', 'core_region_create'),
    ('32', 'core_region_delete'),
    ('33', 'core_region_details'),
    ('34', 'core_region_edit'),
    ('35', 'core_region_index'),
    ('36', 'core_sitemap_create'),
    ('37', 'core_sitemap_deletesitemapnode'),
    ('38', 'core_sitemap_edit'),
    ('39', 'core_sitemap_editsitemapnode'),
    ('40', 'core_sitemap_index'),
    ('41', 'core_users_addpermision'),
    ('42', 'core_users_changestatus'),
    ('43', 'core_users_createaccount'),
    ('44', 'core_users_deletepermision'),
    ('45', 'core_users_editaccount'),
    ('46', 'core_users_index'),
    ('47', 'core_usertype_delete'),
    ('48', 'core_usertype_changestatus'),
    ('49', 'core_usertype_create'),
    ('50', 'core_usertype_details'),
    ('51', 'core_usertype_edit'),
    ('52', 'core_usertype_index');

INSERT INTO corecountry (IdCountry, Code, Description, IsEnabled) VALUES
    ('1', 'CL', 'Chile', true),
    ('2', 'AR', 'Argentina', true),
    ('3', 'PE', 'Peru', false);

INSERT INTO coreregion (IdRegion, IdCountry, Code, Description) VALUES
    ('1', '1', 'RM', 'Metropolitana de Santiago'),
    ('2', '1', 'V', 'Valparaiso'),
    ('3', '2', 'BA', 'Buenos Aires');

INSERT INTO coreprovince (IdProvince, IdRegion, IdCountry, Code, Description) VALUES
    ('1', '1', '1', 'STGO', 'Santiago'),
    ('2', '1', '1', 'CORD', 'Cordillera'),
    ('3', '2', '1', 'VALP', 'Valparaiso');

INSERT INTO coredistrict (IdDistrict, IdProvince, IdRegion, IdCountry, Code, Description) VALUES
    ('1', '1', '1', '1', 'PROV', 'Providencia'),
    ('2', '1', '1', '1', 'NUNO', 'Nunoa'),
    ('3', '2', '1', '1', 'PTEA', 'Puente Alto'),
    ('4', '3', '2', '1', 'VINA', 'Vina del Mar');

INSERT INTO corecompany (IdCompany, Rut, Name, Sucursal, Address, IdCountry, IdRegion, IdProvince, IdDistrict, Phone) VALUES
    ('1', '76123456-7', 'Mirolix SpA', 'Casa Matriz', 'Av. Providencia 1234', '1', '1', '1', '1', '222334455');

INSERT INTO corecompanyusers (IdCompany, IdUser) VALUES ('1', '1');

INSERT INTO coreuserpermission (UserId, IdCompany, RoleId)
    SELECT '1', '1', Id FROM aspnetroles;

INSERT INTO coreprefix (IdPrefix, Name) VALUES ('1', 'Sr.'), ('2', 'Sra.'), ('3', 'Dr.');

INSERT INTO coreusersdata (IdUser, IdPrefix, Name, MidleName, LastName, IdCountry, IdRegion, IdProvince, IdDistrict, MailAddress, Rut) VALUES
    ('1', '1', 'Administrador', 'Sistema', NULL, '1', '1', '1', '1', 'admin@mirolix.cl', '11111111-1');

INSERT INTO coreentitytype (IdEntityType, Name) VALUES ('1', 'Cliente'), ('2', 'Proveedor');

INSERT INTO corecontributor (ContributorCode, Name) VALUES
    ('76111111-1', 'Comercial Andes Ltda'),
    ('76222222-2', 'Servicios del Pacifico SpA'),
    ('77333333-3', 'Transportes Austral SA');

INSERT INTO corewebicon (WebIcon) VALUES ('fa-home'), ('fa-cog'), ('fa-users'), ('fa-globe');

INSERT INTO corewebclass (WebClass) VALUES ('active'), ('open');

INSERT INTO coresitemapnode (NodeKey, KeyParent, Title, Description, ImageUrl, Area, Controller, Action, NodeOrder) VALUES
    ('1', NULL, 'Inicio', 'Raíz del sitio', 'fa-home', 'Core', 'Dashboard', 'Index', 0);

INSERT INTO coreusertype (IdUserType, Name) VALUES ('1', 'Administrador'), ('2', 'Operador');

INSERT INTO coreuserlogtype (Id, Name) VALUES (1, 'Acceso');
