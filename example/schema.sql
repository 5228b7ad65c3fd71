DROP TABLE IF EXISTS Book;
CREATE TABLE Book (Id int AUTO_INCREMENT PRIMARY KEY, Code varchar(10) NOT NULL, Title varchar(50) NOT NULL,
    Price decimal(10,2) NOT NULL, Stock int NOT NULL);
INSERT INTO Book (Code, Title, Price, Stock) VALUES ('B1', 'Emma', 7.50, 3), ('B2', 'Ulysses', 12.00, 0),
    ('B3', 'Walden', 5.25, 8);
